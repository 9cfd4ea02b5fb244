using System.Drawing;

namespace Calderix.GUI
{
    /// <summary>
    /// Colours of the panel and its elements: light text on the dark panel background.
    /// HighContrast switches the widgets to filled title bars and framed windows.
    /// </summary>
    public static class CalderixColors
    {
        public static bool HighContrast = false;

        public static readonly Color Background = Color.FromArgb(40, 40, 44);
        public static readonly Color TextWindow = Color.FromArgb(220, 220, 220);
        public static readonly Color TextWindowTitle = Color.FromArgb(200, 200, 200);
        public static readonly Color TextWindowTitleActive = Color.White;
        public static readonly Color WindowBorder = Color.FromArgb(90, 90, 96);
        public static readonly Color WindowBorderActive = Color.FromArgb(255, 170, 0);
        public static readonly Color TextButtonPressed = Color.White;
        public static readonly Color TextButtonUnpressed = Color.FromArgb(180, 180, 180);
        public static readonly Color TextEdit = Color.FromArgb(230, 230, 230);
        public static readonly Color TextEditActive = Color.FromArgb(255, 200, 0);
        public static readonly Color TextEditWarning = Color.FromArgb(255, 80, 80);
    }
}
