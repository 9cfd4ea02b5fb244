/*
 * Implements a scrollbar thumb dragged along one axis between 30 and the value given to SetRange,
 * drawn over a stretched track image with an optional caption. MouseDown on the thumb catches the
 * event and records the pointer offset, and MouseMove moves the thumb while the button is held.
 * MouseUp ends the drag and raises Clicked if the pointer is still over the thumb. The pressed
 * state switches the thumb image and turns the caption white.
 */
using System;
using Windows = System.Windows.Forms;
using Drawing = System.Drawing;
using Imaging = System.Drawing.Imaging;
using CommunicationTypes = Calderix.Communication.Types;

namespace Calderix.GUI
{
    public sealed class GuiScrollbar : GuiElementBase
    {
        public event EventHandler Clicked;

        private bool buttonDown;
        private bool mouseDown;
        private Drawing.Image off;
        private Drawing.Image on;
        private Drawing.Image edge;
        private int fontOffsetX = 3;
        private int fontOffsetY = 3;

        /// <summary>
        /// Upper bound of the thumb coordinate along its axis, and the track length minus 3; it
        /// stays 0 until SetRange is called.
        /// </summary>
        private int range;
        private bool horizontal;

        private string text = "";
        private Drawing.Font font;
        private Drawing.Color color = Drawing.Color.Black;

        private bool locked;

        private int delta_x;
        private int delta_y;

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                update = true;
            }
        }

        public GuiScrollbar(Drawing.Image edge, Drawing.Image off, Drawing.Image on, bool horizontal)
        {
            this.edge = edge;
            this.off = off;
            this.on = on;
            this.horizontal = horizontal;
            dimensions.Width = off.Width;
            dimensions.Height = off.Height;
            this.font = new Drawing.Font("Microsoft Sans Serif", 11f, Drawing.FontStyle.Regular, Drawing.GraphicsUnit.Pixel, ((byte)(0)));

        }

        public void SetFont(Drawing.Font font, int fontOffsetX, int fontOffsetY)
        {
            this.font = font;
            this.fontOffsetX = fontOffsetX;
            this.fontOffsetY = fontOffsetY;
        }

        public void SetRange(int range)
        {
            this.range = range;
        }

        /// <summary>
        /// Hit-tests the thumb rectangle transformed by the zoom and view offsets, and only when no
        /// earlier element caught the event. The offsets come from raw event coordinates, without
        /// dividing by zoom, matching the raw coordinates MouseMove uses.
        /// </summary>
        public override void MouseDown(GuiMouseEventArgs e)
        {
            Drawing.RectangleF drawingRect = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);
            if (e.NotCatched)
            {
                if (drawingRect.IntersectsWith(new Drawing.Rectangle(e.Location.X, e.Location.Y, 0, 0)))
                {
                    mouseDown = true;
                    buttonDown = true;
                    update = true;

                    e.Catched();

                    locked = true;
                    update = true;
                    delta_x = e.X - Dimensions.X;
                    delta_y = e.Y - Dimensions.Y;
                }
            }
        }

        public override void MouseMove(Windows.MouseEventArgs e)
        {
            if (mouseDown && locked)
            {
                if (horizontal)
                {
                    // The upper clamp runs after the lower one, so a range below 30, including the
                    // default 0, pins the thumb at range. Example: range 200, offset 5 and pointer
                    // 250 give 245, which is clamped to 200.
                    X = e.X - delta_x;
                    if (X < 30)
                    {
                        X = 30;
                    }
                    if (X > range)
                    {
                        X = range;
                    }
                    update = true;
                }
                else
                {
                    Y = e.Y - delta_y;
                    if (Y < 30)
                    {
                        Y = 30;
                    }
                    if (Y > range)
                    {
                        Y = range;
                    }
                    update = true;
                }
            }
        }

        public override void MouseUp(Windows.MouseEventArgs e)
        {
            // Clicked fires only when the release lands inside the thumb's zoomed rectangle; a
            // release elsewhere ends the drag silently.
            if (mouseDown)
            {
                mouseDown = false;
                buttonDown = false;
                update = true;

                Drawing.RectangleF drawingRect = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);
                if (drawingRect.IntersectsWith(new Drawing.Rectangle(e.Location.X, e.Location.Y, 0, 0)) &&
                    Clicked != null)
                {
                    Clicked(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// A null name throws on Trim and falls back to black. An unknown name does not throw, so
        /// the result is whatever Color.FromName returns for it.
        /// </summary>
        public void SetTextColor(string name)
        {
            try
            {
                this.color = Drawing.Color.FromName(name.Trim());
            }
            catch
            {
                this.color = Drawing.Color.Black;
            }
        }

        public void SetTextColor(Drawing.Color color)
        {
            try
            {
                this.color = color;
            }
            catch
            {
                this.color = Drawing.Color.Black;
            }
        }

        public override void Render(Drawing.Graphics g, Imaging.ImageAttributes ia)
        {
            base.Render(g, ia);

            Drawing.Image img;
            Drawing.Color color = this.color;

            // A pressed thumb writes white; a released one uses the color set through SetTextColor.
            if (buttonDown)
            {
                img = on;
                color = Drawing.Color.White;
            }
            else
            {
                img = off;
            }

            g.Save();

            if (horizontal)
            {
                // The track starts at x 31 and spans range + 3 pixels, drawn from the edge image
                // minus its last 3 pixel columns; the vertical branch does the same along y.
                Drawing.Rectangle target = new Drawing.Rectangle(31, Y, range + 3, edge.Height);
                g.DrawImage(edge, target, 0, 0, (float)edge.Width - 3, (float)edge.Height, Drawing.GraphicsUnit.Pixel, ia);
            }
            else
            {
                Drawing.Rectangle target = new Drawing.Rectangle(X, 31, edge.Width, range + 3);
                g.DrawImage(edge, target, 0, 0, (float)edge.Width, (float)edge.Height - 3, Drawing.GraphicsUnit.Pixel, ia);
            }
            // The thumb is copied 1:1 from the image's top-left into the thumb rectangle.
            g.DrawImage(img, dimensions, 0, 0, (float)dimensions.Width, (float)dimensions.Height, Drawing.GraphicsUnit.Pixel, ia);

            if (this.text != "")
            {
                using (Drawing.SolidBrush brush = new Drawing.SolidBrush(color))
                    g.DrawString(this.text, this.font, brush, X + fontOffsetX, Y + fontOffsetY);
            }
        }
    }
}
