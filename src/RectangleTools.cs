/*
 * Maps a rectangle into panel coordinates: offset added, position and size scaled by zoom, then
 * view added; X 100, zoom 0.5, view -20 gives 30.
 */
using System.Drawing;

namespace Calderix.GUI
{
    public static class RectangleTools
    {
        public static RectangleF Zoom(Rectangle rect, float zoom, int offset_x, int offset_y, int view_x, int view_y)
        {
            RectangleF newRect = rect;

            newRect.X += offset_x;
            newRect.Y += offset_y;
            newRect.X *= zoom;
            newRect.Y *= zoom;
            newRect.X += view_x;
            newRect.Y += view_y;

            newRect.Width *= zoom;
            newRect.Height *= zoom;
            return newRect;
        }
    }
}
