/*
 * A group control that binds any number of Volume objects to a single fader, numeric edit field
 * and mute toggle. The constructor builds the three children from skin images, links the fader and
 * edit to each other, switches all three into group mode and can add a context menu with delete
 * and configure items. Each Volume passed to ConnectData is recorded here and handed to all three
 * children, which then refresh from their data. Removal, deletion and reset unsubscribe the
 * widget's Removed handler, so removed objects stop notifying it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calderix.Communication.Types;

namespace Calderix.GUI
{
    public class GuiVolumeGroupWidget : GuiWidget
    {
        /// <summary>
        /// All three children receive exactly the Volumes recorded in this widget's ConnectedData.
        /// </summary>
        private GuiFader fader;
        private GuiToggleButton toggle;
        private GuiEdit edit;
        public bool AutoHide = false;
        /// <summary>
        /// Follows the optional sticky toggle button and is changed only through its ValueChanged
        /// event.
        /// </summary>
        private bool sticky = false;

        public GuiVolumeGroupWidget(GfxLoader skin, bool titleButtons, bool menuEnabled, Dict dict)
            : base(skin.Image("widget0.png"), 1, 0)
        {
            if (titleButtons)
            {
                AddCloseButton(skin.Image("close.png"), skin.Image("close_pressed.png"));
            }

            // === Fader ===
            fader = new GuiFader(skin.Image("fader.png"), skin.Image("fader_highlight.png"), 130, 20, 155, -80, 12, true);
            fader.DrawFaderLine(skin.Image("line.png"));
            fader.EnableRelative(skin.Image("fader2.png"), skin.Image("fader2_highlight.png"));
            fader.DrawScale = true;

            // === Edit ===
            edit = new GuiEdit(-80, 12);
            edit.bg = skin.Image("editField.png");
            edit.EnableRelative(skin.Image("editField.png"));
            edit.X = 12;
            edit.Y = 200;
            edit.SetType("Gain");

            // === Link Fader & Edit ====
            fader.ConnectEditField(edit);
            // The connection is made in both directions, so moving the fader updates the edit
            // field and typing a value moves the fader.
            edit.ConnectFader(fader);

            // === Toggle ====
            toggle = new GuiToggleButton(skin.Image("btn_on_gray_unpressed.png"), skin.Image("btn_on_green_pressed.png"));
            toggle.X = 10;
            toggle.Y = 187;
            toggle.SetType("Mute");

            // === Set to Group mode ===
            fader.SetIsGroup();
            edit.SetIsGroup();
            // Group mode must be set before data is connected; the toggle then redraws on every
            // Value set and wraps its Volume writes in DisableLinks and EnableLinks.
            toggle.SetIsGroup();

            // === Init done. We now can add the components ===
            this.Add(fader);
            this.Add(edit);
            this.Add(toggle);

            // === Load menu ===
            if (menuEnabled)
            {
                this.menu = new ContextMenu();

                // Menu texts are looked up by number in the supplied dictionary.
                MenuItem menuDel = new MenuItem(dict.Get(243));
                menuDel.Click += new EventHandler(this.menuDelete_Click);
                this.menu.MenuItems.Add(menuDel);

                MenuItem menuConfigure = new MenuItem(dict.Get(242));
                menuConfigure.Click += new EventHandler(this.menuConfigure_Click);
                this.menu.MenuItems.Add(menuConfigure);
            }
        }

        public void AddStickyButton(Image sticky, Image sticky_hightlight)
        {
            GuiToggleButton stickyBtn = new GuiToggleButton(sticky, sticky_hightlight);
            // Places the button two button widths and 6 pixels in from the right edge, e.g. widget
            // width 150 and button width 20 give X = 104.
            stickyBtn.X = (Width - stickyBtn.Width * 2) - 6;
            stickyBtn.Y = 2;
            stickyBtn.ValueChanged += new ToggleButtonEventHandler(stickyBtn_ValueChanged);
            Add(stickyBtn);
        }

        private void stickyBtn_ValueChanged(object sender, ToggleButtonEventArgs e)
        {
            this.sticky = e.Value;
        }

        public bool Sticky
        {
            get
            {
                return sticky;
            }
        }

        private void menuDelete_Click(object sender, EventArgs e)
        {
            // Removing a newly created delegate works because delegates to the same method on the
            // same instance compare equal. The list is cleared before emitDelete notifies
            // listeners.
            foreach (DataType data in ConnectedData)
                data.Removed -= new EventHandler(data_Removed);
            ConnectedData.Clear();
            emitDelete();
        }

        public event EventHandler Configure;

        private void menuConfigure_Click(object sender, EventArgs e)
        {
            if (Configure != null)
            {
                Configure(this, new EventArgs());
            }
        }

        protected override void rightMouseClick(Point mouse)
        {
            base.rightMouseClick(mouse);
            // The menu exists only if the widget was built with menuEnabled; it opens at the click
            // point relative to Host.
            if (menu != null)
                menu.Show(this.Host, mouse);
        }

        public void ConnectData(List<DataType> dataList)
        {
            if (dataList != null)
            {
                foreach (DataType data in dataList)
                {
                    ConnectData(data);
                }
            }
        }

        public void ConnectData(DataType data)
        {
            // Only Volume objects are accepted, and an object already connected is skipped, so
            // children never receive duplicates through this widget.
            if (data is Volume && !ConnectedData.Contains(data))
            {
                data.Removed +=new EventHandler(data_Removed);

                //Child-Gui
                ConnectedData.Add(data);
                fader.ConnectData(data);
                // Each child is reinitialised right after receiving the data so that its display
                // reflects the newly added Volume.
                fader.InitFromConnectedData();
                edit.ConnectData(data);
                edit.InitFromConnectedData();
                toggle.ConnectData(data);
                toggle.InitFromConnectedData();
            }
        }

        private void data_Removed(object sender, EventArgs e)
        {
            if (sender is DataType)
            {
                ((DataType)sender).Removed -= new EventHandler(data_Removed);
                ConnectedData.Remove((DataType)sender);
            }
        }

        public List<DataType> ConnectedDataList
        {
            get
            {
                // Returns the live list rather than a copy, so changes made by callers affect this
                // widget's connections.
                return ConnectedData;
            }
        }

        /// <summary>
        /// Resets the connected data of the GuiVolumeGroupWidget and all its child elements
        /// </summary>
        public override void ResetConnectedData()
        {
            foreach (DataType data in ConnectedData)
                data.Removed -= new EventHandler(data_Removed);
            ConnectedData.Clear();
            // The children are cleared as well, so none of them keeps Volumes this widget no
            // longer tracks.
            fader.ResetConnectedData();
            edit.ResetConnectedData();
            toggle.ResetConnectedData();
        }
    }
}
