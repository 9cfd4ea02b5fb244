/*
 * Event data carrying the toggle's new on or off value, which GuiStatusToggle raises after a
 * click.
 */
using System;

namespace Calderix.GUI
{
    public sealed class ToggleButtonEventArgs : EventArgs
    {
        private bool value;
        public bool Value
        {
            get { return value; }
        }

        public ToggleButtonEventArgs(bool value)
        {
            this.value = value;
        }
    }
}
