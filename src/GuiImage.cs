/*
 * Draws a fixed image stretched to its rectangle, which the constructor sizes to the image. Update
 * starts true so the first pass paints it, and each Render clears it.
 */
using Drawing = System.Drawing;
using Imaging = System.Drawing.Imaging;

namespace Calderix.GUI
{
    public sealed class GuiImage : GuiElementBase
    {
        private Drawing.Image img;

        public GuiImage(Drawing.Image img)
        {
            this.img = img;
            this.update = true;
            dimensions.Width = img.Width;
            dimensions.Height = img.Height;
        }

        public override void Render(Drawing.Graphics g, Imaging.ImageAttributes ia)
        {
            base.Render(g, ia);
            this.update = false;
            g.DrawImage(img, dimensions);
        }
    }
}
