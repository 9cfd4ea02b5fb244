/*
 * Draws a push button from an off image and an on image with optional clipped text, raises
 * Clicked, and directly edits connected Volume or Relais data. A left press sets the pressed state
 * and applies the press action to the data. When Repeat is positive, it also starts a Windows
 * Forms timer that repeats Clicked and the press action while the pointer stays over the button.
 * Release stops the timer, fires Clicked when due and applies the release action. Pressing another
 * mouse button during a press ends it the same way but without Clicked.
 */
namespace Calderix.GUI {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    using Calderix.Communication.Types;



    public sealed class GuiButton : GuiElementBase {
        /// <summary>
        /// mouseDown means a press began on this button and has not been released. buttonDown means
        /// the pointer is over the button during that press, and it selects the on image.
        /// </summary>
        bool buttonDown = false;
        bool mouseDown = false;

        int fontOffsetX = 3;
        int fontOffsetY = 3;

        Image off;
        Image on;

        Timer repeatTimer;
        /// <summary>
        /// Set once a repeat tick has fired during the current press. MouseUp checks it so the
        /// press does not get an extra Clicked.
        /// </summary>
        bool repeated = false;

        GuiButtonType type;
        private string text = "";
        private Font font;
        private Color color = CalderixColors.TextButtonUnpressed;

        /// <summary>
        /// Repeat interval in milliseconds. Zero or less disables repeating.
        /// </summary>
        public int Repeat;

        public GuiButton(Image off, Image on) {
            this.off = off;
            this.on = on;

            dimensions.Width = off.Width;
            dimensions.Height = off.Height;

            font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel, 0);
        }

        public void SetFont(Font font, int fontOffsetX, int fontOffsetY) {
            this.font = font;
            this.fontOffsetX = fontOffsetX;
            this.fontOffsetY = fontOffsetY;
        }

        /// <summary>
        /// Only VolumeUp and VolumeDown change connected Volume gain. Any other string gives
        /// Default, under which presses leave Volume untouched.
        /// </summary>
        public void SetType(string type) {
            switch (type) {
                case "VolumeUp":
                    this.type = GuiButtonType.VolumeUp;
                    break;
                case "VolumeDown":
                    this.type = GuiButtonType.VolumeDown;
                    break;
                default:
                    this.type = GuiButtonType.Default;
                    break;
            }
        }

        /// <summary>
        /// No NewData handler is attached here, because the button only writes to its data and
        /// never reads it back.
        /// </summary>
        public void ConnectData(DataType data) {
            if (data != null) {
                this.ConnectedData.Add(data);
            }
        }

        public void ConnectData(List<DataType> dataList) {
            if (dataList != null) {
                foreach (DataType data in dataList) {
                    this.ConnectedData.Add(data);
                }
            }
        }

        public event EventHandler Clicked = null;

        public string Text {
            get {
                return text;
            }
            set {
                text = value;
                update = true;
            }
        }

        public bool repeatEnabled {
            get {
                if (Repeat > 0) {
                    return true;
                }
                return false;
            }
        }

        public override void MouseDown(GuiMouseEventArgs e) {
            RectangleF rect = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);


            if (e.Button == MouseButtons.Left) {
                if (e.NotCatched) {
                    if (rect.IntersectsWith(new Rectangle(e.Location.X, e.Location.Y, 0, 0))) {
                        mouseDown = true;
                        buttonDown = true;

                        update = true;

                        e.Catched();
                        // The press action runs at once, before the first tick. A short click
                        // changes connected data once, and a held button changes it again on each
                        // tick.
                        this.changeConnectedData();

                        if (repeatEnabled) {
                            this.repeated = false;
                            this.repeatTimer = new Timer();
                            this.repeatTimer.Interval = this.Repeat;
                            this.repeatTimer.Tick += new EventHandler(repeatTimer_Tick);
                            this.repeatTimer.Start();
                        }
                    }
                }
            } else {
                // Any other mouse button pressed while a left press is held cancels that press:
                // the timer is dropped and the release action runs, but Clicked is not fired.
                if (mouseDown) {
                    if (repeatTimer != null) {
                        repeatTimer.Stop();
                        repeatTimer.Dispose();
                    }
                    repeatTimer = null;

                    mouseDown = false;
                    buttonDown = false;
                    update = true;

                    changeConnectedDataMouseUp();
                }
            }
        }

        void repeatTimer_Tick(object sender, EventArgs e) {
            // Ticks while the pointer is off the button do nothing but keep the timer running, so
            // repeating resumes when the pointer comes back.
            if (buttonDown) {
                repeated = true;
                if (this.Clicked != null) {
                    this.Clicked(this, new EventArgs());
                }
                this.changeConnectedData();
            }
        }

        public override void MouseMove(MouseEventArgs e) {
            if (mouseDown) {
                RectangleF rect = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);


                if (rect.IntersectsWith(new Rectangle(e.Location.X, e.Location.Y, 0, 0))) {
                    if (!buttonDown) {
                        buttonDown = true;
                        update = true;
                    }
                } else {
                    if (buttonDown) {
                        buttonDown = false;
                        update = true;
                    }
                }
            }
        }

        /// <summary>
        /// Releasing anywhere ends the press, and the release action runs even with the pointer
        /// outside the button. Only Clicked depends on the pointer being over it.
        /// </summary>
        public override void MouseUp(MouseEventArgs e) {
            if (mouseDown) {
                if (repeatTimer != null) {
                    repeatTimer.Stop();
                    repeatTimer.Dispose();
                }
                repeatTimer = null;

                mouseDown = false;
                buttonDown = false;
                update = true;

                RectangleF rect = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);

                // In repeat mode Clicked already fired on each tick, so it is fired on release
                // only when no tick has fired yet.
                if (rect.IntersectsWith(new Rectangle(e.Location.X, e.Location.Y, 0, 0))) {
                    if (!repeatEnabled || !repeated) {
                        if (this.Clicked != null) {
                            this.Clicked(this, new EventArgs());
                        }
                    }
                }
                changeConnectedDataMouseUp();
            }
        }


        /// <summary>
        /// VolumeUp and VolumeDown step gain by 1 per call. Relais items get Time 1000 and Function
        /// 2 whatever the button type, and changeConnectedDataMouseUp sets both back to 0.
        /// </summary>
        private void changeConnectedData() {
            foreach (DataType data in this.ConnectedData) {
                if (data as Volume != null) {
                    Volume volume = (Volume)data;
                    if (type == GuiButtonType.VolumeUp) {
                        volume.Gain += 1;
                    } else if (type == GuiButtonType.VolumeDown) {
                        volume.Gain -= 1;
                    }
                }

                if (data as Relais != null) {
                    Relais relais = (Relais)data;
                    relais.Time = 1000;
                    relais.Function = 2;
                }
            }
        }

        private void changeConnectedDataMouseUp() {
            foreach (DataType data in this.ConnectedData) {
                if (data as Relais != null) {
                    Relais relais = (Relais)data;
                    relais.Time = 0;
                    relais.Function = 0;
                }
            }
        }


        /// <summary>
        /// A null name makes Trim throw, and the colour then falls back to black.
        /// </summary>
        public void SetTextColor(string name) {
            try {
                color = Color.FromName(name.Trim());
            } catch {
                color = Color.Black;
            }
        }

        public void SetTextColor(Color color) {
            try {
                this.color = color;
            } catch {
                this.color = Color.Black;
            }
        }

        public override void Render(Graphics g, ImageAttributes ia) {
            base.Render(g, ia);
            Image img;

            // Each draw picks the image and the text colour from buttonDown and overwrites the
            // color field.
            if (buttonDown) {
                img = on;
                color = CalderixColors.TextButtonPressed;
            } else {
                img = off;
                color = CalderixColors.TextButtonUnpressed;
            }

            g.Save();
            g.DrawImage(img, this.dimensions, 0, 0, dimensions.Width, dimensions.Height, GraphicsUnit.Pixel, ia);

            this.drawBorder(g, img);

            // Empty text draws no label. Longer text is cut one character at a time until it plus
            // an ellipsis fits within Width - 3 pixels, the same clipping ChannelSwitch uses, and
            // is drawn at the font offsets.
            if (text != "") {
                String usetext = text;
                if (g.MeasureString(usetext, font).Width > Width - 3) {
                    int length = usetext.Length;
                    for (int i = 0; i < length; i++) {
                        if (g.MeasureString(usetext + "...", font).Width < Width - 3) {
                            break;
                        }
                        usetext = usetext.Substring(0, usetext.Length - 1);
                    }
                    usetext = usetext + "...";
                }
                using (SolidBrush brush = new SolidBrush(color))
                    g.DrawString(usetext, font, brush, this.X + fontOffsetX, this.Y + fontOffsetY);
            }
        }
    }
}
