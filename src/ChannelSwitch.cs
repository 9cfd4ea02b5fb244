/*
 * Shows a clickable channel selector as one of three images with the channel name on top, and
 * reports clicks through Selected. Its pressed state comes from a ChannelStatus:
 * ConnectChannelStatus reads it once and then re-reads it on every Changed event. A connected
 * ChannelName data item can replace the displayed name. State changes only set update, and drawing
 * happens later in Render, which picks the image and text colour from value and from the channel's
 * visibility.
 */
namespace Calderix.GUI {
    using System;

    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    using Calderix.Communication.Types;



    /// <summary>
    /// Immutable payload of Selected: the switch's channel, whether ctrl was held (Link), and the
    /// switch state before the click (Pressed).
    /// </summary>
    public sealed class ChannelSwitchEventArgs : EventArgs {
        int channel;
        bool link;
        bool pressed;

        public ChannelSwitchEventArgs(int channel, bool link, bool pressed) {
            this.channel = channel;
            this.link = link;
            this.pressed = pressed;
        }

        public int Channel {
            get {
                return this.channel;
            }
        }

        public bool Link {
            get {
                return this.link;
            }
        }

        public bool Pressed {
            get {
                return this.pressed;
            }
        }
    }

    public sealed class ChannelSwitch : GuiElementBase {
        Image off;
        Image on;
        Image highlight;

        bool value;
        int channel;
        private Font font;

        public event ChannelSwitchEventHandler Selected;

        /// <summary>
        /// The element takes its size from the off image. With channelname false, name keeps
        /// whatever the base class holds until a ChannelName update arrives.
        /// </summary>
        public ChannelSwitch(Image off, Image on, Image highlight, int channel, bool channelname) {
            this.off = off;
            this.on = on;
            this.highlight = highlight;

            this.channel = channel;

            if (channelname) {
                this.name = "Channel " + Convert.ToString(channel);
            }

            dimensions.Width = off.Width;
            dimensions.Height = off.Height;

            font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel, 0);
        }

        public void ConnectData(DataType data) {
            if (data != null) {
                this.ConnectedData.Add(data);
                data.NewData += new EventHandler(data_NewData);
            }
        }

        /// <summary>
        /// Only ChannelName senders are handled, and other data raising NewData is ignored. The
        /// name is replaced under the ConnectedData lock, the same object GuiAdjust locks when it
        /// changes that list.
        /// </summary>
        void data_NewData(object sender, EventArgs e) {
            ChannelName chname = sender as ChannelName;
            if (chname != null) {
                lock (this.ConnectedData) {
                    name = chname.Name;
                    update = true;
                }
            }
        }

        public override void ConnectChannelStatus(ChannelStatus status) {
            if (status != null) {
                this.status = status;
                this.status.Changed += new EventHandler(this.status_Changed);
                // Reads the current state at once, so the switch matches the status before the
                // first Changed event.
                this.Value = status.GetChannelStatus(channel);
            }
        }

        void status_Changed(object sender, EventArgs e) {
            this.Value = this.status.GetChannelStatus(channel);
        }

        public bool Value {
            get {
                return value;
            }
            set {
                this.value = value;
                update = true;
            }
        }

        /// <summary>
        /// Pressed in the event args carries the state before the click, because value is forced to
        /// true only after Selected has run, so a click on a switch that is already on reports
        /// true. The event is then marked caught, so later handlers that check NotCatched skip it.
        /// </summary>
        public override void MouseDown(GuiMouseEventArgs e) {
            RectangleF rect = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);
            if (e.NotCatched) {
                if (rect.IntersectsWith(new Rectangle(e.Location, new Size()))) {
                    if (this.Selected != null) {
                        Selected(this, new ChannelSwitchEventArgs(channel, ctrlPressed, this.value));
                    }

                    this.value = true;
                    update = true;
                    e.Catched();
                }
            }
        }

        public override void Render(Graphics g, ImageAttributes ia) {
            base.Render(g, ia);
            Image img;

            // Image choice: off when not pressed, highlight when pressed and the channel is
            // visible in the status, on when pressed but not visible.
            if (value == false) {
                img = this.off;
            } else if (status.ChannelVisible(channel)) {
                img = this.highlight;
            } else {
                img = this.on;
            }
            g.DrawImage(img, this.dimensions, 0, 0, dimensions.Width, dimensions.Height, GraphicsUnit.Pixel, ia);
            this.drawBorder(g, img);


            Color color;

            if (value == false) {
                color = CalderixColors.TextButtonUnpressed;
            } else {
                color = CalderixColors.TextButtonPressed;
            }

            // Shortens the name one character at a time until it plus an ellipsis fits within
            // Width - 3 pixels. The loop runs at most as many times as the name has characters, so
            // a name that never fits ends as the ellipsis alone. For example, a 12-character name
            // whose first 7 characters plus the ellipsis are the first to fit is drawn as those 7
            // characters followed by the ellipsis.
            String usename = name;
            if (g.MeasureString(usename, font).Width > Width - 3) {
                int length = usename.Length;
                for (int i = 0; i < length; i++) {
                    if (g.MeasureString(usename + "...", font).Width < Width - 3) {
                        break;
                    }
                    usename = usename.Substring(0, usename.Length - 1);
                }
                usename = usename + "...";
            }
            using (SolidBrush brush = new SolidBrush(color))
                g.DrawString(usename, font, brush, this.X + 3, this.Y + 3);

        }
    }
}
