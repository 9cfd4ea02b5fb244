/*
 * Draws a line of text at the element's position in a 16-pixel font, by default in partly
 * transparent green. The Text and TextColor setters set update so that a change appears on the
 * next pass.
 */
using Drawing = System.Drawing;
using Imaging = System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Calderix.GUI
{
    public sealed class GuiOSD : GuiElementBase
    {
        Drawing.Font font;
        string text;
        Drawing.Color color;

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

        public Drawing.Color TextColor
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                update = true;
            }
        }

        public GuiOSD(string text)
        {
            this.text = text;
            this.color = Drawing.Color.FromArgb(200, 0, 200, 0);
            this.font = new Drawing.Font("Microsoft Sans Serif", 16f, Drawing.FontStyle.Regular, Drawing.GraphicsUnit.Pixel, ((byte)(0)));
        }

        public GuiOSD(string text, Drawing.Color color)
        {
            this.text = text;
            this.color = color;
            this.font = new Drawing.Font("Microsoft Sans Serif", 16f, Drawing.FontStyle.Regular, Drawing.GraphicsUnit.Pixel, ((byte)(0)));
        }

        public override void Render(Drawing.Graphics g, Imaging.ImageAttributes ia)
        {
            base.Render(g, ia);
            // Resetting the transform draws the text at X, Y in untransformed coordinates, so any
            // zoom or offset on g neither moves nor scales it. Restoring the saved state hands g
            // back to the caller as it was.
            Drawing.Drawing2D.GraphicsState gs = g.Save();
            g.ResetTransform();
            using (Drawing.SolidBrush brush = new Drawing.SolidBrush(color))
                g.DrawString(this.text, this.font, brush, this.X, this.Y);
            g.Restore(gs);
        }
    }
}
