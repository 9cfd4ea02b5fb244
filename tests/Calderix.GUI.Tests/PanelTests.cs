/*
 * Checks GuiPanel's handling of zoom, scrolling, marking, dragging, exclusive widgets and removal,
 * driving it through TestPanel's mouse and paint calls. Widgets from T.Widget are 100 pixels wide,
 * and the click coordinates below are chosen to fall inside or outside them. Ctrl is held through
 * T.Ctrl or T.CtrlClick, which change key state shared by all tests, and it has to be released
 * before any plain click that follows.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calderix.Communication.Types;
using Calderix.GUI;
using Xunit;

public class PanelTests
{
    [Fact]
    public void CtrlWheelZoomsEveryElementWithinLimits()
    {
        TestPanel p = new TestPanel();
        p.ZoomEnabled = true;
        GuiWidget w = T.Widget(1, 1, true);
        w.X = 100;
        w.Y = 100;
        GuiEdit edit = new GuiEdit(-80, 12);
        edit.SetType("Gain");
        edit.X = 10;
        edit.Y = 30;
        w.Add(edit);
        p.Add(w);

        T.Ctrl(true);
        // A Ctrl wheel of 1200 doubles the zoom from 1 to 2.
        p.Wheel(1200);
        T.Ctrl(false);
        Assert.Equal(2f, p.Zoom, 3);

        // The edit field inside the widget is hit where the zoom puts it: (100 + 10) * 2.
        p.Down(222, 262);
        // Pressing on the edit field makes it the active field, which shows in its active text
        // colour.
        Assert.Equal(CalderixColors.TextEditActive, edit.TextColor);
        p.Up(222, 262);

        // Without Ctrl the wheel reaches the active edit field instead of zooming.
        p.Wheel(120);
        Assert.Equal("+0.1", edit.Text);
        Assert.Equal(2f, p.Zoom, 3);

        // Very large steps push past the limits, so the zoom stops at 3 going up and at 0.3 going
        // down.
        T.CtrlClick(() => p.Wheel(120 * 100));
        Assert.Equal(3f, p.Zoom, 3);
        T.CtrlClick(() => p.Wheel(-120 * 100));
        Assert.Equal(0.3f, p.Zoom, 3);
    }

    [Fact]
    public void ViewFollowsTheScrollPosition()
    {
        TestPanel p = new TestPanel(true);
        p.Dock = DockStyle.Fill;
        Form form = new Form();
        form.Size = new Size(400, 300);
        form.Controls.Add(p);
        form.Show();
        GuiWidget w = T.Widget(1, 1, true);
        w.X = 500;
        w.Y = 400;
        p.Add(w);
        // Scrolling to 300,200 moves the view the other way, so after a paint ViewX and ViewY are
        // the negated scroll values.
        p.AutoScrollPosition = new Point(300, 200);
        p.Paint();
        form.Close();
        Assert.Equal(-p.HorizontalScroll.Value, p.ViewX);
        Assert.Equal(-p.VerticalScroll.Value, p.ViewY);
        Assert.True(p.ViewX < 0);

        // A click given in screen terms, the world position plus the negative view offset, hits
        // the widget at 500,400.
        p.Click(500 + p.ViewX + 5, 400 + p.ViewY + 5);
        Assert.True(w.IsMarked);
    }

    [Fact]
    public void ClicksCtrlClicksAndRubberBandMarkWidgets()
    {
        TestPanel p = new TestPanel();
        GuiWidget a = T.Widget(1, 1, true);
        GuiWidget b = T.Widget(1, 2, true);
        b.X = 200;
        p.Add(a);
        p.Add(b);
        int changes = 0;
        p.SelectionChanged += delegate { changes++; };

        p.Click(10, 5);
        Assert.True(a.IsMarked);
        Assert.False(b.IsMarked);
        Assert.True(a.TitleBold);
        Assert.False(b.TitleBold);
        // The click marks a, makes its title bold and reports its device address 1 as active, and
        // SelectionChanged fires once.
        Assert.Equal(1, p.ActiveDeviceAddr);
        Assert.Equal(1, changes);

        // Ctrl adds b to the marks, and the bold title moves to the widget marked most recently.
        T.CtrlClick(() => p.Click(210, 5));
        Assert.Equal(new List<GuiWidget> { a, b }, p.MarkedWidgets);
        Assert.True(b.TitleBold);
        Assert.False(a.TitleBold);

        // Ctrl-clicking a marked widget unmarks only that widget.
        T.CtrlClick(() => p.Click(10, 5));
        Assert.False(a.IsMarked);
        Assert.True(b.IsMarked);

        // A plain click on empty space clears all marks but removes no widget.
        p.Click(500, 500);
        Assert.Empty(p.MarkedWidgets);
        Assert.Equal(2, p.AllWidgets.Count);

        p.MouseSelectionEnabled = true;
        changes = 0;
        // The band from 150,50 to 250,10 overlaps b's span of x 200 to 300, so b is marked and the
        // selection event fires once.
        p.Down(150, 50);
        p.Move(250, 10);
        Assert.True(b.IsMarked);
        Assert.False(a.IsMarked);
        Assert.Equal(1, changes);
        // Widening the band to x 50 overlaps a's span of 0 to 100 and marks it, and narrowing the
        // band to 120 unmarks it again.
        p.Move(50, 10);
        Assert.True(a.IsMarked);
        p.Move(120, 10);
        Assert.False(a.IsMarked);
        p.Up(120, 10);
    }

    [Fact]
    public void DraggingSnapsAndMovesAllMarkedWidgetsWithinLimits()
    {
        TestPanel p = new TestPanel();
        GuiWidget a = T.Widget(1, 1, true);
        GuiWidget b = T.Widget(1, 2, true);
        a.X = 100;
        a.Y = 100;
        b.X = 300;
        b.Y = 100;
        p.Add(a);
        p.Add(b);
        p.Click(110, 105);
        T.CtrlClick(() => p.Click(310, 105));

        p.Down(110, 105);
        // The 27 by 3 pixel move lands a on 120,100 rather than 127,103, and b moves by the same
        // 20. Both turn transparent while dragged.
        p.Move(137, 108);
        Assert.Equal(new[] { 120, 100, 320, 100 }, new[] { a.X, a.Y, b.X, b.Y });
        Assert.True(a.Transparent && b.Transparent);

        // Dragging far left stops a at 0 while b keeps its 200-pixel distance. Dragging far right
        // stops b at 8000, which leaves a at 7800.
        p.Move(-500, 105);
        Assert.Equal(new[] { 0, 200 }, new[] { a.X, b.X });
        p.Move(9000, 105);
        Assert.Equal(new[] { 7800, 8000 }, new[] { a.X, b.X });
        p.Up(9000, 105);
        // Releasing the mouse ends the drag and restores opacity.
        Assert.False(a.Transparent);
    }

    [Fact]
    public void AutoHideGroupIsExclusiveUntilAClickOutside()
    {
        TestPanel p = new TestPanel();
        GuiSpeakerWidget s1 = Speakers.Make(5, 2, 300);
        GuiSpeakerWidget s2 = Speakers.Make(5, 1, 450);
        GuiVolumeGroupWidget g = new GuiVolumeGroupWidget(T.Skin(), true, false, T.Dict());
        g.AutoHide = true;
        g.Visible = true;
        g.ConnectData(new Volume(5, 2, false));
        p.Add(s1);
        p.Add(s2);
        p.Add(g);

        // The click at 50,5 is far left of both speakers, which start at x 300 and 450. Even so s1
        // is marked, matching the group's volume at address 5, channel 2, while s2 has channel 1.
        p.Click(50, 5);
        Assert.True(s1.IsMarked);
        Assert.False(s2.IsMarked);
        // While exclusive only the group gets clicks.
        p.Click(460, 5);
        // The outside click hides the group, removes it from the panel and is used up, so s2 stays
        // unmarked and s1 loses its mark.
        Assert.DoesNotContain(g, p.AllWidgets);
        Assert.False(s2.IsMarked);
        Assert.False(s1.IsMarked);

        GuiVolumeGroupWidget sticky = new GuiVolumeGroupWidget(T.Skin(), true, false, T.Dict());
        sticky.AutoHide = true;
        sticky.Visible = true;
        sticky.AddStickyButton(T.Img(14, 14), T.Img(14, 14));
        p.Add(sticky);
        // This click falls inside the sticky button at the group's right edge and pins the group.
        p.Click(sticky.Width - 28 - 6 + 3, 5);
        Assert.True(sticky.Sticky);
        // A pinned group stays in the panel and outside clicks reach other widgets again, so s2 is
        // marked and stays marked on a second click.
        p.Click(460, 5);
        Assert.Contains(sticky, p.AllWidgets);
        Assert.True(s2.IsMarked);
        p.Click(460, 5);
        Assert.True(s2.IsMarked);

        GuiWidget popup = T.Widget(1, 7, true);
        popup.ExclusiveWidget = true;
        popup.X = 600;
        popup.AddCloseButton(T.Img(14, 14), T.Img(14, 14));
        int closed = 0;
        popup.Close += delegate { closed++; };
        p.Add(popup);
        // This point lies inside the 14-pixel close button at the popup's top right. Closing
        // raises Close once and removes the popup.
        p.Click(600 + 100 - 14 - 3 + 5, 7);
        Assert.Equal(1, closed);
        Assert.DoesNotContain(popup, p.AllWidgets);
    }

    [Fact]
    public void RemovesByDeviceAddressOrElement()
    {
        TestPanel p = new TestPanel();
        GuiWidget a = T.Widget(1, 1, true);
        GuiWidget b = T.Widget(1, 2, true);
        GuiWidget c = T.Widget(1, 1, true);
        GuiText text = new GuiText("text");
        p.Add(a);
        p.Add(b);
        p.Add(c);
        p.Add(text);

        // Removing by address drops every widget with device address 1, here a and c, and leaves
        // b. The GuiText is not counted among the widgets.
        p.Remove(1);
        Assert.Equal(new List<GuiWidget> { b }, p.AllWidgets);
        p.Paint();
        // Painting clears UpdateGui, and changing the text sets it again, which shows the text
        // element is still attached after the address removal.
        Assert.False(p.UpdateGui);
        text.Text = "still here";
        Assert.True(p.UpdateGui);

        p.Remove(b);
        Assert.Empty(p.AllWidgets);
    }
}
