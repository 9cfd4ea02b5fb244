/*
 * Extends the toggle button with a move mode, a right-click menu and access to its preset and
 * connected-data lists. While move mode is on, a press records the pointer offset and starts a
 * drag, MouseMove shifts the button in 10-pixel steps inside its parent, and the next release or
 * press ends both the drag and move mode. With move mode off, presses go to the base toggle. The
 * menu's move item turns move mode back on, and a right click turns it off before the menu opens.
 */
using Calderix.Communication.Types;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Drawing = System.Drawing;
using Imaging = System.Drawing.Imaging;

namespace Calderix.GUI
{
    public class GuiGroupToggleButton : GuiToggleButton
    {
        /// <summary>
        /// The constructor overwrites this starting value with its argument; while true, presses
        /// start a drag instead of toggling.
        /// </summary>
        private bool moveActive = true;
        // moving
        private bool moving;
        /// <summary>
        /// Pointer offset from the button's top-left in unzoomed coordinates, taken when the drag
        /// starts so the button keeps its grip point instead of jumping to the cursor.
        /// </summary>
        private int delta_x;
        private int delta_y;
        // popup menu
        private ContextMenu menu;

        public GuiGroupToggleButton(Drawing.Image off, Drawing.Image on, bool moveActive, Dict dict)
            : base(off, on) {
            SetIsGroup();
            this.menu = new ContextMenu();
            var menuItemMove = new MenuItem(dict.Get(244));
            menuItemMove.Click += new System.EventHandler(menuMove_Click);
            this.menu.MenuItems.Add(menuItemMove);
            var menuItemDelete = new MenuItem(dict.Get(245));
            menuItemDelete.Click += new System.EventHandler(menuDelete_Click);
            this.menu.MenuItems.Add(menuItemDelete);
            var menuItemConfigure = new MenuItem(dict.Get(242));
            menuItemConfigure.Click += new System.EventHandler(menuConfigure_Click);
            this.menu.MenuItems.Add(menuItemConfigure);

            this.moveActive = moveActive;
        }

        /// <summary>
        /// Connected data are cleared and the event raised only when Delete has a subscriber;
        /// otherwise the click does nothing.
        /// </summary>
        private void menuDelete_Click(Object sender, EventArgs e) {
            if (this.Delete != null) {
                this.ConnectedData.Clear();
                this.Delete(this, new EventArgs());
            }
        }

        public event EventHandler Configure;

        public event EventHandler Delete;

        public Dictionary<int, int> PresetList { get { return this.presetList; } }

        public bool IsPresetButton { get { return this.type == GuiToggleType.Preset; } }

        public void ResetPresetList() {
            if (this.presetList != null) {
                this.presetList.Clear();
            }
        }

        private void menuConfigure_Click(Object sender, EventArgs e) {
            if (this.Configure != null) {
                this.Configure(this, new EventArgs());
            }
        }

        private void menuMove_Click(object sender, EventArgs e) {
            moveActive = true;
            update = true;
        }

        public override void MouseMove(System.Windows.Forms.MouseEventArgs e) {
            base.MouseMove(e);

            if (this.moving) {
                // Target top-left in unzoomed coordinates: the pointer divided by zoom, minus the
                // offset captured at drag start.
                int destX = (int)(e.X / zoom) - this.delta_x;
                int destY = (int)(e.Y / zoom) - this.delta_y;

                // The button moves only when the target is more than 10 pixels away, and then by
                // whole tens toward it, so X keeps its remainder mod 10. Example: X 40, target 67
                // gives 40 + 10 * (27 / 10) = 60; the step never passes the target, so the
                // opposite branch then does nothing.
                if (Math.Abs(X - destX) > 10) {
                    if (destX > X) {
                        X = X + 10 * ((destX - X) / 10);
                    }
                    if (destX < X) {
                        X = X - 10 * ((X - destX) / 10);
                    }

                    // X is clamped to at least 10 and at most parent width minus own width minus
                    // 10, rounded down to a ten; with parent 500 and width 75 the limit 415
                    // becomes 410.
                    if (X < 10) {
                        X = 10;
                    }
                    if (X > parent.Width - Width - 10) {
                        X = ((parent.Width - Width - 10) / 10) * 10;
                    }
                    update = true;
                }
                // Same stepping as for X, but the top limit is 30.
                if (Math.Abs(Y - destY) > 10) {
                    if (destY > Y) {
                        Y = Y + 10 * ((destY - Y) / 10);
                    }
                    if (destY < Y) {
                        Y = Y - 10 * ((Y - destY) / 10);
                    }

                    if (Y < 30) {
                        Y = 30;
                    }
                    if (Y > parent.Height - Height - 10) {
                        Y = ((parent.Height - Height - 10) / 10) * 10;
                    }

                    update = true;
                }
            }
        }

        /// <summary>
        /// A press during a drag drops the button and leaves move mode, and a press in move mode
        /// starts the drag. Both branches catch the event so nothing beneath reacts; only outside
        /// move mode does the base toggle see the press.
        /// </summary>
        public override void MouseDown(GuiMouseEventArgs e) {
            if (this.moving) {
                this.moveActive = false;
                this.moving = false;
                this.update = true;
                e.Catched();
            }
            else if (moveActive) {
                this.delta_x = (int)(e.X / zoom) - dimensions.X;
                this.delta_y = (int)(e.Y / zoom) - dimensions.Y;
                this.moving = true;
                this.update = true;
                e.Catched();
            }
            else {
                base.MouseDown(e);
            }
        }

        /// <summary>
        /// Ending the drag on release means press-drag-release finishes a move just as a second
        /// press does.
        /// </summary>
        public override void MouseUp(MouseEventArgs e) {
            if (this.moving) {
                this.moving = false;
                this.moveActive = false;
                this.update = true;
            }
            else {
                base.MouseUp(e);
            }
        }

        public List<DataType> ConnectedDataList { get { return this.ConnectedData; } }

        /// <summary>
        /// In move mode the button is drawn at 30% alpha; the new ImageAttributes replaces the one
        /// passed in and is disposed after drawing.
        /// </summary>
        public override void Render(Drawing.Graphics g, Imaging.ImageAttributes ia) {            
            if (this.moveActive) {
                ia = new Imaging.ImageAttributes();
                Imaging.ColorMatrix cm = new Imaging.ColorMatrix();
                cm.Matrix33 = 0.3F;
                ia.SetColorMatrix(cm);
            }

            base.Render(g, ia);
            if (this.moveActive) {
                ia.Dispose();
            }

            // A drag shows a 2-pixel light blue frame; move mode without a drag shows a 4-pixel
            // one.
            if (this.moving) {
                using (Drawing.Pen pen = new Drawing.Pen(Drawing.Color.LightBlue, 2))
                    g.DrawRectangle(pen, dimensions);
            }
            else if (this.moveActive) {
                using (Drawing.Pen pen = new Drawing.Pen(Drawing.Color.LightBlue, 4))
                    g.DrawRectangle(pen, dimensions);
            }
        }

        /// <summary>
        /// Opening the menu cancels move mode, so later presses toggle unless the move item re-arms
        /// it.
        /// </summary>
        protected override void rightMouseClick(Drawing.Point mouse) {
            base.rightMouseClick(mouse);

            moveActive = false;

            if (this.menu != null) {
                this.menu.Show(this.Host, mouse);
            }            
        }
    }

}
