/*
 * Builds a framed bitmap of the requested size from a small source image once, in the constructor,
 * and draws that cached bitmap on each Render. The four corners are copied unscaled, and the edges
 * are filled by repeating single-pixel rows and columns, so the frame stretches without distorting
 * its corners.
 */
namespace Calderix.GUI {
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Drawing2D;

    public sealed class GuiBevel : GuiElementBase {
        Bitmap bevel = null;
        Image img;

        public GuiBevel(Image img, int x, int y, int width, int height) {
            this.img = img;
            this.dimensions.X = x;
            this.dimensions.Y = y;
            this.dimensions.Width = width;
            this.dimensions.Height = height;


            this.renderBevel(img);
        }

        /// <summary>
        /// The corner size is half the source width and is used for both axes. Each edge repeats
        /// source column or row stretch + 1. For example, with a 20-pixel source and a
        /// 100-pixel-wide bevel, target columns 10 to 89 of the top edge each copy source column
        /// 11. The area inside the edges is never drawn, so it stays transparent in the 32-bit ARGB
        /// bitmap.
        /// </summary>
        private void renderBevel(Image img) {
            bevel = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(bevel);


            ImageAttributes a = new ImageAttributes();

            int stretch = (img.Width / 2);

            // Upper Left
            g.DrawImage(img, new Rectangle(0, 0, stretch, stretch), 0, 0, stretch, stretch, GraphicsUnit.Pixel, a);

            // Upper Right
            g.DrawImage(img, new Rectangle(this.Width - stretch, 0, stretch, stretch), img.Width - stretch, 0, stretch, stretch, GraphicsUnit.Pixel, a);

            // Lower Left
            g.DrawImage(img, new Rectangle(0, this.Height - stretch, stretch, stretch), 0, img.Height - stretch, stretch, stretch, GraphicsUnit.Pixel, a);

            // Lower Right
            g.DrawImage(img, new Rectangle(this.Width - stretch, this.Height - stretch, stretch, stretch), img.Width - stretch, img.Height - stretch, stretch, stretch, GraphicsUnit.Pixel, a);

            for (int x = stretch; x < this.Width - stretch; x++) {
                g.DrawImage(img, new Rectangle(x, 0, 1, stretch), stretch + 1, 0, 1, stretch, GraphicsUnit.Pixel, a);
                g.DrawImage(img, new Rectangle(x, this.Height - stretch, 1, stretch), stretch + 1, img.Height - stretch, 1, stretch, GraphicsUnit.Pixel, a);
            }

            for (int y = stretch; y < this.Height - stretch; y++) {
                g.DrawImage(img, new Rectangle(0, y, stretch, 1), 0, stretch + 1, stretch, 1, GraphicsUnit.Pixel, a);
                g.DrawImage(img, new Rectangle(this.Width - stretch, y, stretch, 1), img.Width - stretch, stretch + 1, stretch, 1, GraphicsUnit.Pixel, a);
            }
            a.Dispose();
            g.Dispose();
        }

        public override void Render(Graphics g, ImageAttributes ia) {
            base.Render(g, ia);
            // The cached bitmap never changes after construction, so the element clears its own
            // update flag on each draw.
            update = false;
            Rectangle rect = new Rectangle(this.X, this.Y, this.Width, this.Height);
            g.DrawImage(bevel, rect, 0, 0, this.dimensions.Width, this.dimensions.Height, GraphicsUnit.Pixel, ia);
        }
    }
}
