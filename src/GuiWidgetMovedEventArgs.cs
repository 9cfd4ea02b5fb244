/*
 * Carries the horizontal and vertical offsets of a widget move, set once in the constructor and
 * read back through the X and Y properties.
 */
using System;

namespace Calderix.GUI
{
    public class GuiWidgetMovedEventArgs : EventArgs
    {
        private int delta_x;
        private int delta_y;

        public int X
        {
            get
            {
                return delta_x;
            }

        }

        public int Y
        {
            get
            {
                return delta_y;
            }

        }

        public GuiWidgetMovedEventArgs(int delta_x, int delta_y)
        {
            this.delta_x = delta_x;
            this.delta_y = delta_y;
        }

    }

}
