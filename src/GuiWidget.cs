/*
 * A draggable, window-like GUI element that owns a list of child elements, passes mouse, keyboard,
 * focus, zoom, view and host changes on to them, and draws them over its background image into a
 * cached bitmap. Add wires each child to the widget's position offset, zoom and shared
 * ChannelStatus, and hooks channel switches and grouped toggle buttons. The cached bitmap is
 * redrawn only when it is missing or when the widget or any visible child reports Update, and it
 * is freed when Render runs while hidden. A context menu is built up by the Add... methods and
 * ConnectDeviceInfo and is shown on right-button release. Its items raise CopyPaste or
 * ResetWindowPositions, reset the children, or open rename dialogs. Left-button drags report
 * snapped movement deltas through Moved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System;
using System.Windows.Forms;
using Calderix.Communication.Types;

namespace Calderix.GUI
{
  public class GuiWidget:GuiElementBase
  {
    /// <summary>
    /// Background image: its size sets the widget's dimensions in the constructor, and it is drawn
    /// first on every redraw.
    /// </summary>
    protected Image bg;
    /// <summary>
    /// Child elements in drawing order, with later entries drawn on top; MouseDown walks them in
    /// reverse so the topmost child sees a click first. Remove and renderWidget lock on this list.
    /// </summary>
    protected List<GuiElementBase> elements;
    /// <summary>
    /// When true, a left-button press does not start a drag.
    /// </summary>
    public bool FixedWindow;
    public bool ExclusiveWidget;
    /// <summary>
    /// True while a left-button drag is in progress: set in MouseDown and cleared in MouseUp.
    /// </summary>
    protected bool locked;
    /// <summary>
    /// Cached rendering of the whole widget; null means renderWidget must create it and redraw
    /// everything.
    /// </summary>
    private Bitmap graphics_buffer;
    protected Font font;
    protected Font fontBold;
    protected Color color;
    /// <summary>
    /// Offset from the widget origin to the mouse, in unzoomed coordinates, taken when a drag
    /// starts.
    /// </summary>
    protected int delta_x, delta_y;
    /// <summary>
    /// Created in the constructor and handed to every child through ConnectChannelStatus; channel
    /// switch events and the link buffer calls go through it.
    /// </summary>
    private ChannelStatus channelStatus;
    public List<DataType> MyData;
    private DeviceAlias alias;
    /// <summary>
    /// Context menu; stays null until a menu-building method or ConnectDeviceInfo creates it. It is
    /// shown on right-button release.
    /// </summary>
    protected ContextMenu menu;
    /// <summary>
    /// Optional text lookup for menu captions; when it is null, the English defaults are used.
    /// Captions are read when items are built, so SetDict must come first.
    /// </summary>
    private Dict dict;
    private bool isMainWidget;
    /// <summary>
    /// Toggle that shows and hides this widget; the Visible setter writes the widget's state back
    /// to it.
    /// </summary>
    private GuiElementBase myViewHideButton;  
    protected int deviceAddr;

    /// <summary>
    /// Records a right-button press inside the widget; the menu opens only if the release also
    /// lands inside.
    /// </summary>
    private bool rightMouseDown;
    
    /// <summary>
    /// Position at the previous drag step; Moved deltas are measured from it.
    /// </summary>
    protected int last_X;
    protected int last_Y;

    protected bool transparent;

    protected bool titleBold;

    /// <summary>
    /// Marked widgets get a bold title and the active border colour; markedFixed makes Unmark do
    /// nothing.
    /// </summary>
    protected bool marked;
    protected bool markedFixed;
    
    public void SetLinkId(int id)
    {
      this.linkId = id;
    }

    public int LinkId
    {
      get
      {
        return this.linkId;
      }
    }

    /// <summary>
    /// Returns the link state from the shared channel status, or null when there is no channel
    /// status.
    /// </summary>
    public byte[] GetLinkBuf()
    {
      if (this.channelStatus != null)
      {
        return this.channelStatus.GetLinkBuf();
      }
      return null;
    }

    public void SetLinkBuf(byte[] links)
    {
      if (this.channelStatus != null)
      {
        this.channelStatus.SetLinkBuf(links);
      }
    }
    public event GuiWidgetMovedHandler Moved;
    /// <summary>
    /// Hooks a child into the widget: parent, host and zoom are set before it joins the list, then
    /// it gets the current offset and the shared channel status.
    /// </summary>
    public virtual void Add(GuiElementBase element)
    {
      // Adding the same element twice throws, instead of drawing it and passing it events twice.
      if (elements.Contains(element))
      {
        throw new Exception("This GUI Widget already contains this element");
      }
      element.Parent = this;
      element.Host = host;
      element.Zoom(zoom);
      elements.Add(element);

      // Children keep coordinates relative to the widget; the offset is the widget's current
      // position, and the X and Y setters refresh it through updateOffset.
      element.SetOffset(dimensions.X, dimensions.Y);
      element.ConnectChannelStatus(channelStatus);

        // is channelswitch
      if (element is ChannelSwitch)
      {
        connectChannelswitch((ChannelSwitch)element);
      }
        // is togglebutton exclusiv
      if (element is GuiToggleButton)
      {
        connectExclusiveToggle((GuiToggleButton)element);
      }
    }

    /// <summary>
    /// Same as the four-argument constructor, with link set to true.
    /// </summary>
    public GuiWidget(Image img, int outputs, int deviceAddr)
      : this(img, outputs, deviceAddr, true)
    {
    }
    /// <summary>
    /// Window title; the Text setter cuts it to 32 characters.
    /// </summary>
    protected string text = "no title";
    /// <summary>
    /// Stays -1 until SetLinkId is called.
    /// </summary>
    private int linkId = -1;
    private Control control = new Control();
    /// <summary>
    /// Set by Mark and Unmark and cleared at the start of each redraw.
    /// </summary>
    protected bool markChanged = true;

    /// <summary>
    /// Subscribes to the alias's NewData so the title follows the device name and address, and
    /// appends a "Rename device" menu item.
    /// </summary>
    public void ConnectDeviceInfo(DeviceAlias da)
    {
      this.alias = da;
      da.NewData += new EventHandler(da_NewData);
      this.addRenameFunction();
    }
    /// <summary>
    /// Appends a "Rename channels" submenu with one entry per channel name. A separator goes before
    /// it only if the menu already existed.
    /// </summary>
    public void AddOutputChannelNameList(List<ChannelName> channelNameList)
    {
      if (this.menu == null)
        this.menu = new ContextMenu();
      else
        menu.MenuItems.Add("-");
      string title = "Rename channels";
      string outputText = "Rename output channel {0}";
      string inputText = "Rename input channel {0}";
      // Only the submenu title and the output entry format come from the dictionary; input entries
      // always use the English format.
      if (this.dict != null)
      {
        title = this.dict.Get(162);
        outputText = this.dict.Get(163);
      }
      MenuItem renameMenu = new MenuItem(title);
      this.menu.MenuItems.Add(renameMenu);
      foreach (ChannelName channelName in channelNameList)
      {
        MenuItem menuItem;
        // Example with no dictionary: an input channel 3 gives "Rename input channel 3", and any
        // other type gives "Rename output channel 3".
        if(channelName.ChannelType == ChannelType.Input)
          menuItem = new MenuItem(string.Format(inputText, channelName.Channel));
        else
          menuItem = new MenuItem(string.Format(outputText, channelName.Channel));
        // The Tag carries the ChannelName, which renameChannelClick edits in place.
        menuItem.Tag = channelName;
        menuItem.Click += new EventHandler(this.renameChannelClick);
        renameMenu.MenuItems.Add(menuItem);
      }
    }

    /// <summary>
    /// Appends "Rename device", preceded by a separator when the menu already existed.
    /// </summary>
    private void addRenameFunction()
    {
      if (this.menu == null)
        this.menu = new ContextMenu();
      else
        this.menu.MenuItems.Add("-");
      
      MenuItem menuItem;
      if (this.dict != null)
        menuItem = new MenuItem(this.dict.Get(166));
      else
        menuItem = new MenuItem("Rename device");
      menuItem.Click += new EventHandler(this.renameClick);
      this.menu.MenuItems.Add(menuItem);
    }

    /// <summary>
    /// Unlike the other builders, this always adds a separator first, even to a freshly created
    /// menu.
    /// </summary>
    public void AddResetWindowPositions()
    {
      if (this.menu == null)
        this.menu = new ContextMenu();
      MenuItem menuItem = new MenuItem("-");
      this.menu.MenuItems.Add(menuItem);

      if (this.dict != null)
        menuItem = new MenuItem(this.dict.Get(164));
      else
        menuItem = new MenuItem("Reset window positions");
      menuItem.Click += new EventHandler(this.resetWindowPositions);
      this.menu.MenuItems.Add(menuItem);
    }

    public event EventHandler ResetWindowPositions;

    /// <summary>
    /// Does nothing when nobody subscribes to ResetWindowPositions.
    /// </summary>
    private void resetWindowPositions(object sender, EventArgs e)
    {
      if (this.ResetWindowPositions == null)
        return;
      this.ResetWindowPositions(this, new EventArgs());
    }

    /// <summary>
    /// Adds "Sync" directly, with no separator.
    /// </summary>
    public void AddSync()
    {
      if (this.menu == null)
        this.menu = new ContextMenu();
      MenuItem menuItem;
      if (this.dict != null)
        menuItem = new MenuItem(this.dict.Get(165));
      else
        menuItem = new MenuItem("Sync");
      menuItem.Click += new EventHandler(this.syncClick);
      this.menu.MenuItems.Add(menuItem);

    }
    /// <summary>
    /// Raises a Copy of displayed-only data and then a Paste of all active data, in that order,
    /// through the same CopyPaste event.
    /// </summary>
    private void syncClick(object sender, EventArgs e)
    {
      this.copyClick(this, e);
      this.pasteClick(this, e);
    }

    public void SetDict(Dict dict)
    {
      this.dict = dict;
    }

    /// <summary>
    /// Adds Copy and Paste, a separator, then Reset; a leading separator is added only when the
    /// menu already existed.
    /// </summary>
    public void AddCopyPasteReset()
    {
      if (this.menu == null)
        this.menu = new ContextMenu();
      else
        this.menu.MenuItems.Add(new MenuItem("-"));
      string copyTitle = "Copy";
      string pasteTitle = "Paste";
      string resetTitle = "Reset";
      if (this.dict != null)
      {
        copyTitle = this.dict.Get(159);
        pasteTitle = this.dict.Get(160);
        resetTitle = this.dict.Get(161);
      }
      MenuItem menuItem = new MenuItem(copyTitle);
      menuItem.Click += new EventHandler(this.copyClick);
      this.menu.MenuItems.Add(menuItem);
      menuItem = new MenuItem(pasteTitle);
      menuItem.Click += new EventHandler(this.pasteClick);
      this.menu.MenuItems.Add(menuItem);
      menuItem = new MenuItem("-");
      this.menu.MenuItems.Add(menuItem);
      menuItem = new MenuItem(resetTitle);
      menuItem.Click += new EventHandler(this.resetClick);
      this.menu.MenuItems.Add(menuItem);
    }

    public event DataCopyHandler CopyPaste;
    /// <summary>
    /// Paste sends every active data item (displayedOnly false), while copy sends only the
    /// displayed ones.
    /// </summary>
    private void pasteClick(object sender, EventArgs e)
    {
      if (this.CopyPaste == null)
        return;
      this.CopyPaste(this, new DataCopyEventArgs(DataCopyType.Paste, this.name, this.generateCopyPasteList(false)));
    }

    private void copyClick(object sender, EventArgs e)
    {
      if (this.CopyPaste == null)
        return;
      this.CopyPaste(this, new DataCopyEventArgs(DataCopyType.Copy, this.name, this.generateCopyPasteList(true)));
    }

    /// <summary>
    /// Gathers the data from each GuiEdit child in list order. A data item shared by several edits
    /// is kept once, because of the Contains check. Children that are not GuiEdit add nothing.
    /// </summary>
    private List<DataType> generateCopyPasteList(bool displayedOnly)
    {
      List<DataType> dataTypeList = new List<DataType>();
      foreach (GuiElementBase guiElementBase in this.elements)
      {
        GuiEdit guiEdit = guiElementBase as GuiEdit;
        if (guiEdit != null)
        {
          foreach (DataType dataType in guiEdit.GetActiveData(displayedOnly))
          {
            if (!dataTypeList.Contains(dataType))
              dataTypeList.Add(dataType);
          }
        }
      }
      return dataTypeList;
    }
    
    /// <summary>
    /// Resets every child to its default, hidden children included.
    /// </summary>
    private void resetClick(object sender, EventArgs e)
    {
      foreach (GuiElementBase guiElementBase in this.elements)
        guiElementBase.ResetToDefault();
    }

    /// <summary>
    /// Does nothing if no device alias is connected; the name changes only when the dialog returns
    /// OK.
    /// </summary>
    private void renameClick(object sender, EventArgs e)
    {
      if (this.alias == null)
        return;
      EditName editName = new EditName(this.alias.Name, this.dict);
      if (editName.ShowDialog() != DialogResult.OK)
        return;
      this.alias.Name = editName.NewName;
    }

    private void renameChannelClick(object sender, EventArgs e)
    {
      // The Tag was set in AddOutputChannelNameList; a sender without a ChannelName tag is
      // ignored.
      ChannelName channelName = ((MenuItem) sender).Tag as ChannelName;
      if (channelName == null)
        return;
      EditName editName = new EditName(channelName.Name, this.dict);
      if (editName.ShowDialog() != DialogResult.OK)
        return;
      channelName.Name = editName.NewName;
    }
    
    private void da_NewData(object sender, EventArgs e)
    {
      // The title gets the device address, for example "Amp ID:5".
      this.Text = ((DeviceAlias) sender).Name + " ID:" + ((DeviceAlias) sender).DeviceAddr.ToString();
      // Forces a redraw so the new title is painted.
      this.update = true;
    }
    
    public bool IsMainWidget
    {
      get
      {
        return isMainWidget;
      }
    }

    /// <summary>
    /// A main widget hides itself when its close button is clicked, even without a view/hide
    /// toggle.
    /// </summary>
    public void SetMainWidget()
    {
      this.isMainWidget = true;
      this.update = true;
    }

    private void connectChannelswitch(ChannelSwitch cs)
    {
      cs.Selected += new ChannelSwitchEventHandler(cs_Changed);
    }

    private void connectExclusiveToggle(GuiToggleButton exclusiveToggle)
    {
      exclusiveToggle.ValueChanged += new ToggleButtonEventHandler(exclusiveToggle_ValueChanged);
    }

    /// <summary>
    /// Passes focus loss to every child after the widget's own handling.
    /// </summary>
    public override void FocusLost()
    {
      base.FocusLost();
      foreach (GuiElementBase element in elements)
      {
        element.FocusLost();
      }
    }
    /// <summary>
    /// Acts only when a button turns on and its Exclusive group is above 0. Example: if A, B and C
    /// all have Exclusive 2 and B turns on, A and C are set off and each pushes the change through
    /// ChangeConnectedData.
    /// </summary>
    private void exclusiveToggle_ValueChanged(object sender, ToggleButtonEventArgs e)
    {
      if (sender is GuiToggleButton)
      {
        GuiToggleButton button = (GuiToggleButton)sender;
        if (button.Value && button.Exclusive > 0)
        {
          foreach (GuiElementBase element in elements)
          {
            if (element != (GuiElementBase)sender && element is GuiToggleButton && ((GuiToggleButton)element).Exclusive == button.Exclusive)
            {
              ((GuiToggleButton)element).Value = false;
              ((GuiToggleButton)element).ChangeConnectedData();
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Subscribes to either toggle kind. The button is stored even if it is neither, so the Visible
    /// setter and the close button can find it.
    /// </summary>
    public void ConnectViewHideToggle(GuiElementBase btn)
    {
      if (btn is GuiToggleButton)
        ((GuiToggleButton)btn).ValueChanged += btn_ValueChanged;
      if (btn is GuiStatusToggle)
        ((GuiStatusToggle)btn).ValueChanged += btn_ValueChanged;
      myViewHideButton = btn;
    }

    /// <summary>
    /// Shows or hides the widget from the toggle's value.
    /// </summary>
    private void btn_ValueChanged(object sender, ToggleButtonEventArgs e)
    {
      this.Visible = e.Value;
      if (Visible)
      {
        // On the first showing with no stored position, the widget is placed against the right
        // edge of the widget that owns the toggle, at the same Y. Example: an owner at X=100 with
        // width 200 puts this widget at X=300. The X and Y setters clear NoPos, so this placement
        // happens only once.
        if (NoPos)
        {
          GuiElementBase p = ((GuiElementBase)sender).Parent;
          if (p != null && p is GuiWidget)
          {
            GuiWidget me = (GuiWidget)p;
            X = me.X + me.Width;
            Y = me.Y;
            updateOffset();
          }
        }
        this.EmitSelect();
      }
      
    }
    
    public void EmitSelect()
    {
      if (this.Select == null)
        return;
      this.Select(this, new EventArgs());
    }

    /// <summary>
    /// The displayed channel is always updated. With link set, a press sets the channel status to
    /// false and a release sets it to true. Without link, a press is ignored and a release sets
    /// false.
    /// </summary>
    private void cs_Changed(object sender, ChannelSwitchEventArgs e)
    {
      this.channelStatus.SetDisplayedChannel(e.Channel);
      if (e.Link)
      {
        if (e.Pressed)
          this.channelStatus.SetChannelStatus(e.Channel, false, e.Link);
        else
          this.channelStatus.SetChannelStatus(e.Channel, true, e.Link);
      }
      else
      {
        if (e.Pressed)
          return;
        this.channelStatus.SetChannelStatus(e.Channel, false, e.Link);
      }
    }

    public event EventHandler Delete;

    /// <summary>
    /// Lets subclasses raise Delete; nothing happens when there are no subscribers.
    /// </summary>
    protected void emitDelete()
    {
      if (this.Delete == null)
        return;
      this.Delete(this, new EventArgs());
    }

    public void Remove(GuiElementBase element)
    {
      // Holds the same lock as renderWidget, so the list does not change during a redraw.
      lock (this.elements)
        this.elements.Remove(element);
      this.update = true;
    }

    public int DeviceAddr
    {
      get
      {
        return this.deviceAddr;
      }
    }

    /// <summary>
    /// The widget starts hidden and takes its size from the background image; ChannelStatus is
    /// built from the output count and the link flag.
    /// </summary>
    public GuiWidget(Image img, int outputs, int deviceAddr, bool link)
    {
      this.deviceAddr = deviceAddr;

      font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel, 0);

      fontBold = new Font("Microsoft Sans Serif", 11, FontStyle.Bold, GraphicsUnit.Pixel, 0);
     
      visible = false;
      bg = img;
      elements = new List<GuiElementBase>();
      dimensions.Width = img.Width;
      dimensions.Height = img.Height;

      channelStatus = new ChannelStatus(outputs, link);
    }

    /// <summary>
    /// Puts the button 3 pixels from the right edge and 2 from the top, using Width at call time.
    /// Example: width 300 and a 14-pixel button give X=283.
    /// </summary>
    public void AddCloseButton(Image close, Image close_hightlight)
    {
      GuiButton btn = new GuiButton(close, close_hightlight);
      btn.X = Width - btn.Width - 3;
      btn.Y = 2;
      btn.Clicked += new EventHandler(closebtn_Clicked);
      Add(btn);
    }

    /// <summary>
    /// Hides the widget only when it has a view/hide toggle or is the main widget, and always
    /// raises Close afterwards.
    /// </summary>
    private void closebtn_Clicked(object sender, EventArgs e)
    {
      if (myViewHideButton != null || isMainWidget)
      {
        update = true;
        Visible = false;
      }
      if (Close != null)
      {
        Close(this, new EventArgs());
      }
    }
    


    public override bool Visible
    {
      get
      {
        return base.Visible;
      }
      set
      {
        // Mirrors the new state onto the view/hide toggle so the two stay in step.
        base.Visible = value;
        if (myViewHideButton != null)
        {
          if (myViewHideButton is GuiToggleButton)
            ((GuiToggleButton)myViewHideButton).Value = value;
          if (myViewHideButton is GuiStatusToggle)
            ((GuiStatusToggle)myViewHideButton).Value = value;
        }
      }
    }
    
    public virtual event EventHandler Select;
    
    public event EventHandler Close;

    /// <summary>
    /// Hit test uses zoomed screen coordinates.
    /// </summary>
    public override void MouseDown(GuiMouseEventArgs e)
    {
      // Widget bounds converted to screen coordinates with zoom, position offset and view; MouseUp
      // uses the same test.
      RectangleF dz = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);
      // The first pass selects the widget and notes a right press before the children see the
      // event, as long as nothing has caught it yet.
      if (e.NotCatched)
      {
        // Hit test with a zero-size rectangle: a point strictly inside dz counts, and points
        // exactly on its edges do not.
        if (dz.IntersectsWith(new Rectangle(e.Location, new Size())))
        {
          if (Select != null)
            Select(this, new EventArgs());
          update = true;
          if (e.Button == MouseButtons.Right)
            rightMouseDown = true;
        }
      }
      // Reverse order, so children drawn later and on top get the click first; hidden children are
      // skipped.
      for (int j = elements.Count - 1; j >= 0; j--)
      {
        if (elements[j].Visible)
        {
          elements[j].MouseDown(e);
        }
      }
      // After the children, an uncaught click inside is claimed by the widget itself, either to
      // start a drag or to run the right-click hook.
      if (e.NotCatched)
      {
        if (dz.IntersectsWith(new Rectangle(e.Location, new Size())))
        {
          e.Catched();
          if (e.Button == MouseButtons.Left && !FixedWindow)
          {
            locked = true;
            update = true;
            this.last_X = X;
            this.last_Y = Y;
            // Example: at zoom 2 with the mouse at x=400 and X=150, delta_x becomes 400/2-150=50.
            delta_x = (int)(e.X / zoom) - dimensions.X;
            delta_y = (int)(e.Y / zoom) - dimensions.Y;
          }
          if (e.Button == MouseButtons.Right)
          {
            rightMouseClick(new Point(e.X, e.Y));
          }
        }
      }
    }
    /// <summary>
    /// Hook for subclasses, called on a right-button press inside the widget; empty here.
    /// </summary>
    protected virtual void rightMouseClick(Point mouse)
    {

    }


    public bool Locked
    {
      get
      {
        return this.locked;
      }
    }

    private void emitMove(int delta_x, int delta_y)
    {
      if (this.Moved == null)
        return;
      this.Moved(this, new GuiWidgetMovedEventArgs(delta_x, delta_y));
    }

    /// <summary>
    /// Children see the move first. While dragging, the target position is the unzoomed mouse
    /// position minus the grab offset.
    /// </summary>
    public override void MouseMove(MouseEventArgs e)
    {
      foreach (GuiElementBase element in elements)
        element.MouseMove(e);
      if (locked)
      {
        int x = (int)(e.X / zoom) - delta_x;
        int y = (int)(e.Y / zoom) - delta_y;

        // Snapping moves only in whole 10-pixel steps toward the target, and only once the gap
        // exceeds 10. Example: X=100 with target 127 gives 120, while target 108 leaves 100.
        int snap = 10;
        int new_X = X;
        int new_Y = Y;
          if (Math.Abs(new_X - x) > snap)
          {
            if (x > new_X)
            {
              new_X += snap * ((x - new_X) / snap);
            }
            if (x < new_X)
            {
              new_X -= snap * ((new_X - x) / snap);
            }
            update = true;
          }
          if (Math.Abs(new_Y - y) > snap)
          {
            if (y > new_Y)
            {
              new_Y += snap * ((y - new_Y) / snap);
            }
            if (y < new_Y)
            {
              new_Y -= snap * ((new_Y - y) / snap);
            }
            update = true;
          }

        // The snapped position is not written to X or Y here; only the delta from last_X and
        // last_Y goes out through Moved.
        if (update)
        {
          updateOffset();
          emitMove(new_X - last_X, new_Y - last_Y);
        }
        // These follow X and Y, which change only if something else moves the widget, so each
        // delta is measured from the position that results.
        last_X = X;
        last_Y = Y;
      }
    }

    public override void MouseUp(MouseEventArgs e)
    {
      // The menu opens at the mouse position on Host only when both the right press and its
      // release fall inside the widget.
      if (rightMouseDown && e.Button == MouseButtons.Right)
      {
        rightMouseDown = false;
        RectangleF dz = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);
        if (dz.IntersectsWith(new Rectangle(e.Location, new Size())))
        {
          if (menu != null)
            menu.Show(this.Host, new Point(e.X, e.Y));
        }
      }
      if (locked)
      {
        locked = false;
        update = true;
      }
      // Every mouse release clears transparency, with a redraw if it was set.
      Transparent = false;
      foreach (GuiElementBase elm in elements)
        elm.MouseUp(e);
    }

    public override void MouseWheel(MouseEventArgs e)
    {
      foreach (GuiElementBase element in elements)
        element.MouseWheel(e);
    }

    public override void KeyDown(KeyEventArgs e)
    {
      foreach (GuiElementBase element in elements)
        element.KeyDown(e);
    }

    public override void KeyUp(KeyEventArgs e)
    {
      foreach (GuiElementBase element in elements)
      {
        element.KeyUp(e);
      }
    }

    /// <summary>
    /// Redraws the cache if needed, then copies it to the target. While hidden, the cache is freed
    /// and rebuilt in full on the next visible render.
    /// </summary>
    public override void Render(Graphics g, ImageAttributes ia)
    {
      if (visible)
      {
        renderWidget();
        base.Render(g, ia);
        if (transparent)
        {
          // A temporary ImageAttributes is used here, so the caller's ia is left as it is and only
          // this one is disposed.
          ia = new ImageAttributes();
          ColorMatrix cm = new ColorMatrix();
          // Matrix33 scales alpha, so the widget is drawn at 30% opacity.
          cm.Matrix33 = 0.3f;
          ia.SetColorMatrix(cm);
        }
        g.DrawImage(graphics_buffer, dimensions, 0, 0, dimensions.Width, dimensions.Height, GraphicsUnit.Pixel, ia);
        if (transparent)
          ia.Dispose();
      }
      else
      {
        if (graphics_buffer != null)
          graphics_buffer.Dispose();
        graphics_buffer = null;
      }
    }

    public bool Transparent
    {
      get
      {
        return transparent;
      }
      set
      {
        if (value != transparent)
        {
          transparent = value;
          update = true;
        }
      }
    }

    /// <summary>
    /// Values longer than 32 characters are cut. Example: a 40-character name keeps its first 32.
    /// </summary>
    public string Text
    {
      get
      {
        return text;
      }
      set
      {
        if (value.Length > 32)
        {
          text = value.Substring(0, 32);
        }
        else
        {
          text = value;
        }
        update = true;
      }
    }

    /// <summary>
    /// Drawing order: clear to transparent, background, the title bar in high contrast, the title
    /// text at (3,3), the visible children under the list lock, then the border.
    /// </summary>
    private void renderWidget()
    {
      if (graphics_buffer == null || Update)
      {
        markChanged = false;
        ImageAttributes ia = new ImageAttributes();

        if (graphics_buffer == null)
        {
          // Created at the current size only when it is missing; after that the same bitmap is
          // reused for every redraw.
          graphics_buffer = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
        }
        using (Graphics g = Graphics.FromImage(graphics_buffer))
        {
          // ARGB 0 is fully transparent, so areas the background leaves empty stay see-through.
          g.Clear(Color.FromArgb(0));
          Rectangle rn = new Rectangle(0, 0, Width, Height);
          g.DrawImage(bg, rn, 0, 0, dimensions.Width, dimensions.Height, GraphicsUnit.Pixel, ia);
          
          Color c = CalderixColors.TextWindowTitle;
          Font f = font;
          
          if(titleBold || marked)
            f = fontBold;
          // In high-contrast mode a 20-pixel title bar is filled, and its colour and the text
          // colour depend on whether the widget is marked.
          if (CalderixColors.HighContrast)
          {
            if (marked)
            {
              using (SolidBrush brush = new SolidBrush(CalderixColors.WindowBorderActive))
                g.FillRectangle(brush, rn.X, rn.Y, rn.Width - 1, 20);
              c = CalderixColors.TextWindowTitleActive;
            }
            else
            {
              using (SolidBrush brush = new SolidBrush(CalderixColors.WindowBorder))
                g.FillRectangle(brush, rn.X, rn.Y, rn.Width - 1, 20);
              c = CalderixColors.TextWindowTitle;
            }
          }
          using (SolidBrush brush = new SolidBrush(c))
            g.DrawString(text, f, brush, 3, 3);
          lock (elements)
          {
            foreach (GuiElementBase element in elements)
            {
              if (element.Visible)
              {
                element.Render(g, ia);
              }
            }
          }
          
          // Marked widgets always get the active border; other widgets get a border only in high
          // contrast.
          if (marked)
          {
            using (Pen pen = new Pen(CalderixColors.WindowBorderActive))
              g.DrawRectangle(pen, rn.X, rn.Y, rn.Width - 1, rn.Height - 1);
          }
          else if (CalderixColors.HighContrast)
          {
            using (Pen pen = new Pen(CalderixColors.WindowBorder))
              g.DrawRectangle(pen, rn.X, rn.Y, rn.Width - 1, rn.Height - 1);
          }
        }
        ia.Dispose();
        
        // Clearing the flag here is what makes the cache reusable until something requests another
        // redraw.
        update = false;
      }
    }
    public bool TitleBold
    {
      get { return titleBold; }
      set
      {
        if (value != titleBold)
        {
          titleBold = value;
          update = true;
        }
      }
    }
    private void checkUpdate()
    {
      if (getElementsUpdate())
        update = true;
    }
    /// <summary>
    /// True if any visible child reports Update. The loop does not stop early, so every visible
    /// child's getter is read; hidden children never trigger a redraw.
    /// </summary>
    protected bool getElementsUpdate()
    {
      bool update = false;
      foreach (GuiElementBase element in elements)
      {
        if (element.Visible && element.Update)
          update = true;
      }
      return update;
    }


    /// <summary>
    /// Reading this can set the widget's own flag when a child needs a redraw, and the flag then
    /// stays set until renderWidget clears it.
    /// </summary>
    public override bool Update
    {
      get
      {
        checkUpdate();
        return update;
      }
    }

    /// <summary>
    /// Stores the zoom and passes it to every child; Add applies it to children added later.
    /// </summary>
    public override void Zoom(float zoom)
    {
      this.zoom = zoom;

      foreach (GuiElementBase element in elements)
      {
        element.Zoom(zoom);
      }
    }

    public override void SetView(int x, int y)
    {
      view_x = x;
      view_y = y;

      foreach (GuiElementBase element in elements)
      {
        element.SetView(view_x, view_y);
      }
    }

    
    /// <summary>
    /// Gives each child the widget's current position as its offset.
    /// </summary>
    private void updateOffset()
    {
      foreach (GuiElementBase element in elements)
      {
        element.SetOffset(dimensions.X, dimensions.Y);
      }
    }

    /// <summary>
    /// Setting the host passes it to every existing child; Add gives it to later ones.
    /// </summary>
    public override Control Host
    {
      get
      {
        return host;
      }
      set
      {
        host = value;
        foreach (GuiElementBase element in elements)
        {
          element.Host = host;
        }
      }
    }

    public override int X
    {
      get
      {
        return dimensions.X;
      }
      // Any explicit move clears NoPos, so btn_ValueChanged will not place the widget again.
      set
      {
        dimensions.X = value;
        updateOffset();
        NoPos = false;
      }
    }

    public override int Y
    {
      get
      {
        return dimensions.Y;
      }
      set
      {
        dimensions.Y = value;
        updateOffset();
        NoPos = false;
      }
    }

    public bool IsMarked
    {
      get
      {
        return marked;
      }
    }
    /// <summary>
    /// Has no effect while the mark is pinned by SaveMark.
    /// </summary>
    public virtual void Unmark()
    {
      if (markedFixed == false)
      {
        marked = false;
        markChanged = true;
        update = true;
      }
    }
    public virtual void Mark()
    {
      marked = true;
      markChanged = true;
      update = true;
    }

    /// <summary>
    /// Pins the mark only if the widget is marked now.
    /// </summary>
    public void SaveMark()
    {
      if (marked)
      {
        markedFixed = true;
      }
    }

    /// <summary>
    /// Unpins first, so the Unmark that follows takes effect.
    /// </summary>
    public void DeleteMark()
    {
      markedFixed = false;
      Unmark();
    }
  }
}
