/*
 * Supplies the shared fixtures for the GUI tests: skin and language files beside the test
 * binaries, blank or filled bitmaps, visible widgets, and synthetic mouse, key and menu input. The
 * mouse helpers build Down, Move and Up events and call the element's handlers in that order, so
 * drag state set on Down is seen by Move and Up. Ctrl support writes straight into a static key
 * state table in Mono's X11 layer, which every test shares, and test parallelization is turned off
 * for the assembly. TestPanel exposes GuiPanel's protected handlers in the same way.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Calderix.GUI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Input and drawing helpers: the tests drive elements through their public mouse and key
/// methods, as GuiPanel does.
/// </summary>
static class T
{
    /// <summary>
    /// Skin and language files are looked up relative to the directory the tests run from.
    /// </summary>
    public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    public static GfxLoader Skin() { return new GfxLoader(Path.Combine(Dir, "skin")); }
    public static Dict Dict() { return new Dict(Path.Combine(Dir, "lang", "en.txt")); }

    public static Bitmap Img(int w, int h) { return new Bitmap(w, h); }

    public static Bitmap Img(int w, int h, Color c)
    {
        Bitmap b = new Bitmap(w, h);
        using (Graphics g = Graphics.FromImage(b)) g.Clear(c);
        return b;
    }

    public static GuiWidget Widget(int outputs, int addr, bool link)
    {
        // Each widget made here gets a blank 100 by 80 image. The panel tests rely on the
        // 100-pixel width when they click near a widget's right edge.
        GuiWidget w = new GuiWidget(Img(100, 80), outputs, addr, link);
        w.Visible = true;
        return w;
    }

    public static GuiMouseEventArgs Ev(int x, int y, MouseButtons b = MouseButtons.Left, int delta = 0)
    {
        return new GuiMouseEventArgs(new MouseEventArgs(b, 1, x, y, delta));
    }

    public static void Down(GuiElementBase e, int x, int y, MouseButtons b = MouseButtons.Left) { e.MouseDown(Ev(x, y, b)); }
    /// <summary>
    /// Move reports zero clicks with the left button still held, as during a drag.
    /// </summary>
    public static void Move(GuiElementBase e, int x, int y) { e.MouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
    public static void Up(GuiElementBase e, int x, int y, MouseButtons b = MouseButtons.Left) { e.MouseUp(new MouseEventArgs(b, 1, x, y, 0)); }

    public static void Click(GuiElementBase e, int x, int y, MouseButtons b = MouseButtons.Left)
    {
        Down(e, x, y, b);
        Up(e, x, y, b);
    }

    public static void Drag(GuiElementBase e, int x0, int y0, int x1, int y1)
    {
        Down(e, x0, y0);
        Move(e, x1, y1);
        Up(e, x1, y1);
    }

    public static void Key(GuiElementBase e, params Keys[] keys)
    {
        foreach (Keys k in keys) e.KeyDown(new KeyEventArgs(k));
    }

    /// <summary>
    /// Holds Ctrl for Control.ModifierKeys by setting Mono's X11 key state table.
    /// </summary>
    public static void Ctrl(bool down)
    {
        // A Control is created first so that the X11 platform layer is started and its static
        // Keyboard object exists.
        new Control();
        Assembly swf = typeof(Control).Assembly;
        object kb = swf.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        byte[] table = (byte[])kb.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(kb);
        // 0x11 is Keys.ControlKey. A high bit of 0x80 marks the key as pressed, and 0 releases it.
        table[0x11] = down ? (byte)0x80 : (byte)0;
    }

    public static void CtrlClick(Action click)
    {
        Ctrl(true);
        // The finally block releases Ctrl even if the click throws, so later tests do not run with
        // Ctrl held.
        try { click(); } finally { Ctrl(false); }
    }

    public static ContextMenu Menu(object o)
    {
        // Walks from the concrete type up through its base types and returns the first non-null
        // private field named menu declared at that level. Returns null when no level has one.
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField("menu", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null && f.GetValue(o) != null) return (ContextMenu)f.GetValue(o);
        }
        return null;
    }

    public static void MenuClick(object o, string text)
    {
        foreach (MenuItem i in Menu(o).MenuItems)
        {
            // Top-level items match by Text or Name, but submenu items match only by Text, and
            // only one submenu level is searched. Unmatched text throws an ArgumentException that
            // carries it.
            if (i.Text == text || i.Name == text) { i.PerformClick(); return; }
            foreach (MenuItem sub in i.MenuItems)
                if (sub.Text == text) { sub.PerformClick(); return; }
        }
        throw new ArgumentException(text);
    }

    public static Bitmap Render(GuiElementBase e, int w, int h)
    {
        Bitmap b = new Bitmap(w, h);
        // The element draws into a fresh bitmap of the given size with default image attributes,
        // so what it paints can be sampled by pixel.
        using (Graphics g = Graphics.FromImage(b)) e.Render(g, new ImageAttributes());
        return b;
    }

    /// <summary>
    /// Pumps the message loop for a while, so Windows Forms timers tick.
    /// </summary>
    public static void Pump(int ms)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (DateTime.Now < end)
        {
            // DoEvents processes queued messages, including timer ticks. The 5 ms sleep keeps the
            // loop from spinning.
            Application.DoEvents();
            System.Threading.Thread.Sleep(5);
        }
    }
}

/// <summary>
/// A GuiPanel whose protected mouse and paint handlers the tests call as the window would.
/// </summary>
class TestPanel : GuiPanel
{
    public TestPanel(bool scroll = false) : base(scroll)
    {
        // Docking is turned off and a fixed 1000 by 800 size is set, so hit tests have a known
        // area without a parent form.
        Dock = DockStyle.None;
        Size = new Size(1000, 800);
    }

    public void Down(int x, int y, MouseButtons b = MouseButtons.Left) { OnMouseDown(new MouseEventArgs(b, 1, x, y, 0)); }
    /// <summary>
    /// Move, Click and Paint are declared new because Control already has members with these names.
    /// </summary>
    public new void Move(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
    public void Up(int x, int y, MouseButtons b = MouseButtons.Left) { OnMouseUp(new MouseEventArgs(b, 1, x, y, 0)); }
    /// <summary>
    /// Gives a wheel delta with no position or buttons; the zoom tests pair it with Ctrl.
    /// </summary>
    public void Wheel(int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta)); }
    public void Wheel(MouseEventArgs e) { OnMouseWheel(e); }

    public new void Click(int x, int y, MouseButtons b = MouseButtons.Left)
    {
        Down(x, y, b);
        Up(x, y, b);
    }

    public new Bitmap Paint()
    {
        Bitmap b = new Bitmap(Width, Height);
        // Paints the whole client area into a bitmap, as a window paint would.
        using (Graphics g = Graphics.FromImage(b)) OnPaint(new PaintEventArgs(g, ClientRectangle));
        return b;
    }
}
