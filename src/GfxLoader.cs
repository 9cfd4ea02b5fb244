using System.IO;
using Drawing = System.Drawing;

namespace Calderix.GUI
{
    /// <summary>
    /// Loads the images of one skin folder (skin/ ships with the library).
    /// </summary>
    public sealed class GfxLoader
    {
        private string folder;

        public GfxLoader(string folder)
        {
            this.folder = folder;
        }

        public Drawing.Image Image(string fileName)
        {
            return new Drawing.Bitmap(Path.Combine(folder, fileName));
        }
    }
}
