/*
 * Presents one speaker channel as a movable, selectable panel that draws its name, device address,
 * channel and group/combine flags into a cached bitmap. Name, address, channel and sub-array flag
 * follow the speaker preset data through its NewData event. An optional SpeakerPosition is kept in
 * step with X and Y in both directions. Presses go to child elements first, then start a drag,
 * open the context menu or raise Select. Group and combine lists link widgets so that marking or
 * unmarking one spreads to the others.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Drawing = System.Drawing;
using Imaging = System.Drawing.Imaging;
using Windows = System.Windows.Forms;
using FDataTypes = Calderix.Communication.Types;

namespace Calderix.GUI
{
    /// <summary>
    /// Carries the Name of the clicked context menu item, such as Load, Save or Routing, so that
    /// one handler can tell the forwarded items apart.
    /// </summary>
    public sealed class ContextMenuEventArgs : EventArgs
    {
        private string name;

        public string Name
        {
            get
            {
                return name;
            }
        }

        public ContextMenuEventArgs(string name)
        {
            this.name = name;
        }
    };

    public class GuiSpeakerWidget : GuiWidget
    {
        /// <summary>
        /// Data links assigned from outside; in this class only DisplayLight is used, by the sign
        /// and light menu items and by Unmark.
        /// </summary>
        public FDataTypes.Volume Volume;
        public FDataTypes.DisplayLight DisplayLight;
        public FDataTypes.SystemDelay Delay;
        public FDataTypes.DynamicGain DynamicGain;
        public FDataTypes.ChannelName OutputChannelName;
        public Calderix.Communication.ComDeviceStatus Status;

        private Drawing.Image bg_selected;
        /// <summary>
        /// Offscreen bitmap holding the rendered panel; it is created on first render at the size
        /// the widget has then, reused afterwards, and redrawn only when renderWidget sees a
        /// change.
        /// </summary>
        private Drawing.Bitmap graphics_buffer;
        private Drawing.Font titleFont;
        private int channel;
        private int stackId;
        private int deviceClass;
        private bool validForSubArray;
        private Dict dict;
        private int stackMax;

        public int Channel
        {
            get
            {
                return channel;
            }
        }

        public bool ValidForSubArray
        {
            get
            {
                return validForSubArray;
            }
        }

        /// <summary>
        /// When false, moving the widget no longer writes X and Y into the connected
        /// SpeakerPosition.
        /// </summary>
        public bool StorePosition = true;

        private FDataTypes.SpeakerPosition position;

        /// <summary>
        /// The title is the speaker's display name. An empty name becomes dictionary text 154, or
        /// preName for a stack member whose stackId is above 0. Subscribing to the preset data
        /// makes later name, address and channel changes redraw the panel.
        /// </summary>
        public GuiSpeakerWidget(Drawing.Image bg, Drawing.Image bg_selected, FDataTypes.CurrentSpeakerPresetName speaker, int deviceClass, int stackId,
            int stackMax, string preName, Dict dict)
            : base(bg, 1, speaker.DeviceAddr)
        {
            this.dict = dict;
            this.deviceAddr = speaker.DeviceAddr;
            this.channel = speaker.Channel;
            this.text = speaker.NameDisplay;
            this.deviceClass = deviceClass;
            this.stackId = stackId;
            this.stackMax = stackMax;
            this.validForSubArray = speaker.FeatureSubArray;
            if (text == "")
            {
                text = dict.Get(154);

                if (this.stackId > 0)
                {
                    text = preName;
                }
            }

            speaker.NewData += new System.EventHandler(speaker_NewData);

            this.bg_selected = bg_selected;
            this.visible = true;
            this.update = true;

            titleFont = new Drawing.Font("Microsoft Sans Serif", 11f, Drawing.FontStyle.Bold, Drawing.GraphicsUnit.Pixel, ((byte)(0)));


            // Items named Sign, LightOn and LightOff act on DisplayLight here. Every other named
            // item is forwarded through ContextMenuClicked with its Name, and the items with text
            // "-" show as separators.
            this.menu = new ContextMenu();
            MenuItem tempItem = new MenuItem(dict.Get(175));
            tempItem.Name = "Sign";
            tempItem.Click += new System.EventHandler(contextMenuSignClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(256));
            tempItem.Name = "LightOn";
            tempItem.Click += new System.EventHandler(contextMenuLightOnClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(257));
            tempItem.Name = "LightOff";
            tempItem.Click += new System.EventHandler(contextMenuLightOffClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem("-");
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(176));
            tempItem.Name = "Load";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(177));
            tempItem.Name = "Save";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem("-");
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(178));
            tempItem.Name = "Speaker";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(179));
            tempItem.Name = "SpeakerDatabase";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(180));
            tempItem.Name = "Rename";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem("-");
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(181));
            tempItem.Name = "Combine";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(182));
            tempItem.Name = "Release";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem("-");
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(183));
            tempItem.Name = "Group";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(184));
            tempItem.Name = "UnGroup";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem("-");
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(185));
            tempItem.Name = "Database";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem("-");
            this.menu.MenuItems.Add(tempItem);

            tempItem = new MenuItem(dict.Get(254));
            tempItem.Name = "Routing";
            tempItem.Click += new System.EventHandler(contextMenuClicked);
            this.menu.MenuItems.Add(tempItem);

            this.TitleBold = true;
        }

        private void contextMenuClicked(object sender, EventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && this.ContextMenuClicked != null)
            {
                this.ContextMenuClicked(this, new ContextMenuEventArgs(item.Name));
            }
        }

        /// <summary>
        /// Each light action is ignored until DisplayLight has been assigned.
        /// </summary>
        private void contextMenuSignClicked(object sender, EventArgs e)
        {
            if (this.DisplayLight != null)
            {
                this.DisplayLight.Sign = true;
            }
        }

        private void contextMenuLightOnClicked(object sender, EventArgs e)
        {
            if (this.DisplayLight != null)
            {
                this.DisplayLight.On = true;
            }
        }

        private void contextMenuLightOffClicked(object sender, EventArgs e)
        {
            if (this.DisplayLight != null)
            {
                this.DisplayLight.On = false;
            }
        }

        /// <summary>
        /// Seeds the position data with the widget's current place before subscribing, so the
        /// widget's location wins at connection time; the third value is always 0. From then on,
        /// position changes move the widget and widget moves write into the position.
        /// </summary>
        public void ConnectPosition(FDataTypes.SpeakerPosition pos)
        {
            pos.SetValues(X, Y, 0);
            this.position = pos;
            this.position.NewData += new EventHandler(position_NewData);
        }

        private void position_NewData(object sender, EventArgs e)
        {
            // Through the X and Y setters, these values are also written back into position when
            // StorePosition is true.
            this.X = this.position.X;
            this.Y = this.position.Y;
            this.update = true;
        }

        public event ContextMenuEventHandler ContextMenuClicked;

        /// <summary>
        /// The sender must be the CurrentSpeakerPresetName subscribed in the constructor;
        /// markChanged forces renderWidget to rebuild the bitmap with the new text.
        /// </summary>
        private void speaker_NewData(object sender, EventArgs e)
        {
            this.Text = ((FDataTypes.CurrentSpeakerPresetName)sender).NameDisplay;
            this.deviceAddr = ((FDataTypes.CurrentSpeakerPresetName)sender).DeviceAddr;
            this.channel = ((FDataTypes.CurrentSpeakerPresetName)sender).Channel;
            this.validForSubArray = ((FDataTypes.CurrentSpeakerPresetName)sender).FeatureSubArray;

            this.markChanged = true;
            this.update = true;
        }

        public override event EventHandler Select;

        public int DeviceClass
        {
            get
            {
                return deviceClass;
            }
        }

        public int StackId
        {
            get
            {
                return stackId;
            }
        }

        public int StackMax
        {
            get
            {
                return stackMax;
            }
        }

        public override void MouseDown(GuiMouseEventArgs e)
        {
            // Records whether the press hit this widget before the children see it, so Select is
            // raised even when a child catches the press.
            bool selectionTriggered = false;
            Drawing.RectangleF drawingRect = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);
            if (e.NotCatched)
            {
                if (drawingRect.IntersectsWith(new System.Drawing.Rectangle(e.Location, new System.Drawing.Size())))
                {
                    selectionTriggered = true;
                }
            }

            // Children are asked from last to first, the reverse of the order renderWidget draws
            // them, so the element drawn on top gets the press first.
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                if (elements[i].Visible)
                {
                    elements[i].MouseDown(e);
                }
            }

            // Only a hit that no child caught is handled here. A left press without Ctrl starts a
            // drag, remembering the start position and the offset in unzoomed coordinates. A right
            // press opens the menu.
            if (e.NotCatched)
            {
                if (drawingRect.IntersectsWith(new System.Drawing.Rectangle(e.Location, new System.Drawing.Size())))
                {
                    e.Catched();
                    if (e.Button == Windows.MouseButtons.Left)
                    {
                        if (!(ctrlPressed))
                        {
                            locked = true;
                            last_X = X;
                            last_Y = Y;
                            delta_x = (int)(e.X / zoom) - dimensions.X;
                            delta_y = (int)(e.Y / zoom) - dimensions.Y;
                        }

                        update = true;
                    }
                    else if (e.Button == Windows.MouseButtons.Right)
                    {
                        if (menu != null)
                        {
                            menu.Show(Host, new System.Drawing.Point(e.X, e.Y));
                        }
                        // A right press handled here opens the menu without selecting; if a child
                        // caught it instead, Select is still raised.
                        selectionTriggered = false;
                    }
                }
            }

            // raise event if object itselft or child objects have been selected
            if (selectionTriggered && this.Select != null)
            {
                this.Select(this, new EventArgs());
            }
        }

        public override void MouseUp(Windows.MouseEventArgs e)
        {
            base.MouseUp(e);
            this.SaveMark();

            // After the base handles the release, the final location goes to the position data in
            // one SetValues call.
            if (position != null)
            {
                position.SetValues(X, Y, 0);
            }
        }

        private void renderWidget()
        {
            // The cached bitmap is rebuilt only on first use, when a child element needs an
            // update, or after a data, mark, group or combine change; otherwise Render reuses it.
            if (graphics_buffer == null || getElementsUpdate() || markChanged || groupOrCombineChanged)
            {
                markChanged = false;
                groupOrCombineChanged = false;

                Drawing.Imaging.ImageAttributes ia = new Drawing.Imaging.ImageAttributes();
                if (graphics_buffer == null)
                {
                    // Allocated once at the current size; later rebuilds draw into the same
                    // bitmap.
                    graphics_buffer = new Drawing.Bitmap(Width, Height, Drawing.Imaging.PixelFormat.Format32bppArgb);
                }

                Drawing.Graphics g = Drawing.Graphics.FromImage(graphics_buffer);
                // Cleared to fully transparent, so areas the background does not cover stay
                // see-through.
                g.Clear(Drawing.Color.FromArgb(0));

                Drawing.Rectangle target = new Drawing.Rectangle(0, 0, Width, Height);
                Drawing.Image imgBackground = bg;
                // A marked widget uses the selected background and the active title colour.
                if (marked)
                {
                    imgBackground = this.bg_selected;
                }

                g.DrawImage(imgBackground, target, 0, 0, (float)dimensions.Width, (float)dimensions.Height, Drawing.GraphicsUnit.Pixel, ia);

                Drawing.Color colorFont = CalderixColors.TextWindowTitle;
                if (marked)
                {
                    colorFont = CalderixColors.TextWindowTitleActive;
                }
                Drawing.Font tempFont = font;
                if (titleBold)
                {
                    tempFont = fontBold;
                }

                using (Drawing.SolidBrush brush = new Drawing.SolidBrush(colorFont))
                    g.DrawString(this.text, tempFont, brush, 5, 4);

                // The id line uses the normal font and plain text colour whether or not the widget
                // is marked.
                colorFont = CalderixColors.TextWindow;
                using (Drawing.SolidBrush brush = new Drawing.SolidBrush(colorFont))
                    g.DrawString("Id: " + this.deviceAddr.ToString() + " / Ch: " + this.channel.ToString(), this.font, brush, 5, 25);

                // The flags read G when grouped and C when combined, so a widget in both shows GC
                // beside the id line.
                string groupCombineText = "";
                if (spkGroupList != null && spkGroupList.Count > 0)
                {
                    groupCombineText += "G";
                }
                if (spkCombineList != null && spkCombineList.Count > 0)
                {
                    groupCombineText += "C";
                }
                using (Drawing.SolidBrush brush = new Drawing.SolidBrush(colorFont))
                    g.DrawString(groupCombineText, this.font, brush, 75, 25);

                // Children render into the bitmap with the same attributes object, before it is
                // disposed.
                foreach (GuiElementBase element in elements)
                {
                    element.Render(g, ia);
                }
                g.Dispose();
                ia.Dispose();
            }
        }

        /// <summary>
        /// True when the combine list has any member; grouping alone does not count.
        /// </summary>
        public bool IsInStack
        {
            get
            {
                if (spkCombineList != null && spkCombineList.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Searches only the combine list, by device address, and returns false when there is no
        /// list.
        /// </summary>
        public bool StackedWith(int deviceAddr)
        {
            if (spkCombineList != null)
            {
                foreach (GuiSpeakerWidget speaker in spkCombineList)
                {
                    if (speaker.DeviceAddr == deviceAddr)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void Render(System.Drawing.Graphics g, Imaging.ImageAttributes ia)
        {
            this.update = false;
            renderWidget();

            // A transparent widget is drawn from the bitmap at 30% alpha through a new attributes
            // object, which replaces the caller's and is disposed after use.
            if (transparent)
            {
                ia = new Drawing.Imaging.ImageAttributes();
                Drawing.Imaging.ColorMatrix cm = new Drawing.Imaging.ColorMatrix();
                cm.Matrix33 = 0.3F;
                ia.SetColorMatrix(cm);
            }

            g.DrawImage(graphics_buffer, dimensions, 0, 0, (float)dimensions.Width, (float)dimensions.Height, Drawing.GraphicsUnit.Pixel, ia);
            if (transparent)
            {
                ia.Dispose();
            }
        }

        /// <summary>
        /// Setting X or Y mirrors the value into the connected position unless StorePosition is
        /// false.
        /// </summary>
        public override int X
        {
            get
            {
                return base.X;
            }
            set
            {
                base.X = value;

                if (this.position != null && StorePosition == true)
                {
                    position.X = value;
                }
            }
        }

        public override int Y
        {
            get
            {
                return base.Y;
            }
            set
            {
                base.Y = value;

                if (this.position != null && StorePosition == true)
                {
                    position.Y = value;
                }
            }
        }

        /// <summary>
        /// Marking spreads to every member of the group and combine lists. Members already marked
        /// are skipped, so a list that points back here is not marked again once IsMarked reports
        /// true.
        /// </summary>
        public override void Mark()
        {
            base.Mark();

            if (spkGroupList != null)
            {
                foreach (GuiSpeakerWidget spk in spkGroupList)
                {
                    if (!spk.IsMarked)
                    {
                        spk.Mark();
                    }
                }
            }
            if (spkCombineList != null)
            {
                foreach (GuiSpeakerWidget spk in spkCombineList)
                {
                    if (!spk.IsMarked)
                    {
                        spk.Mark();
                    }
                }
            }
        }

        /// <summary>
        /// Members are cleared with DeleteMark rather than Unmark, so the unmarking does not
        /// cascade through their own lists or touch their display lights. This widget's sign light
        /// is switched off if it is on.
        /// </summary>
        public override void Unmark()
        {
            base.Unmark();

            if (spkGroupList != null)
            {
                foreach (GuiSpeakerWidget spk in spkGroupList)
                {
                    if (spk.IsMarked)
                    {
                        spk.DeleteMark();
                    }
                }
            }
            if (spkCombineList != null)
            {
                foreach (GuiSpeakerWidget spk in spkCombineList)
                {
                    if (spk.IsMarked)
                    {
                        spk.DeleteMark();
                    }
                }
            }

            if (this.DisplayLight != null && this.DisplayLight.Sign == true)
            {
                this.DisplayLight.Sign = false;
            }
        }

        private List<GuiSpeakerWidget> spkGroupList;

        public List<GuiSpeakerWidget> SpkGroupList
        {
            get
            {
                return this.spkGroupList;
            }
        }

        /// <summary>
        /// Stores the given list itself rather than a copy, and flags the bitmap for redraw so the
        /// G marker appears.
        /// </summary>
        public void Group(List<GuiSpeakerWidget> channels)
        {
            this.spkGroupList = channels;
            this.groupOrCombineChanged = true;
        }

        /// <summary>
        /// Unmarks every member before dropping the list, then flags a redraw; without a list,
        /// nothing happens.
        /// </summary>
        public void UnGroup()
        {
            if (this.spkGroupList != null)
            {
                foreach (GuiSpeakerWidget spk in spkGroupList)
                {
                    spk.Unmark();
                }
                this.spkGroupList = null;
                this.groupOrCombineChanged = true;
            }
        }

        private List<GuiSpeakerWidget> spkCombineList;

        /// <summary>
        /// Works like Group but for the combine list, which also drives IsInStack, StackedWith and
        /// the C marker.
        /// </summary>
        public void Combine(List<GuiSpeakerWidget> channels)
        {
            this.spkCombineList = channels;
            this.groupOrCombineChanged = true;
        }

        public void Release()
        {
            if (this.spkCombineList != null)
            {
                foreach (GuiSpeakerWidget spk in spkCombineList)
                {
                    spk.Unmark();
                }
                this.spkCombineList = null;
                this.groupOrCombineChanged = true;
            }
        }

        /// <summary>
        /// Set by Group, UnGroup, Combine and Release, and cleared by renderWidget when it rebuilds
        /// the bitmap.
        /// </summary>
        bool groupOrCombineChanged = false;
    }
}
