/*
 * Exercises GuiWidget behaviour through simulated input: window titling from a DeviceAlias, the
 * close button, a view/hide toggle, the copy, paste, sync and reset menu entries, rename dialogs,
 * and channel switches with their link buffers. Each test sets up widgets and wires events to
 * counters or lists. It then drives clicks or menu entries and asserts visibility, positions, data
 * values and link bytes. The rename test relies on Answer arming a timer before each menu click,
 * so the EditName dialog is answered while it is open. ChannelStatus rules are also checked
 * directly, without a widget.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calderix.Communication.Types;
using Calderix.GUI;
using Xunit;

public class WidgetTests
{
    [Fact]
    public void DeviceInfoTitlesTheWindowAndFollowsRenames()
    {
        GuiWidget w = T.Widget(2, 5, true);
        DeviceAlias alias = new DeviceAlias(5, 0, false);
        w.ConnectDeviceInfo(alias);
        alias.Name = "Amp";
        // The title is the alias name followed by the alias's device ID, here 5.
        Assert.Equal("Amp ID:5", w.Text);
        alias.Name = "A very long device name that goes on";
        // A long name is cut to its first 32 characters, and the ID suffix is dropped.
        Assert.Equal("A very long device name that goe", w.Text);
    }

    [Fact]
    public void CloseButtonHidesMainWidgetAndRaisesClose()
    {
        GuiWidget plain = T.Widget(1, 1, true);
        GuiWidget main = T.Widget(1, 1, true);
        main.SetMainWidget();
        int closed = 0;
        foreach (GuiWidget w in new[] { plain, main })
        {
            w.AddCloseButton(T.Img(14, 14), T.Img(14, 14));
            w.Close += delegate { closed++; };
            // The click lands 85 across and 4 down from the widget's origin; the view/hide test
            // reuses this offset, shifted by the child's position.
            T.Click(w, 100 - 17 + 2, 4);
        }
        // Both widgets raise Close, but only the one marked by SetMainWidget hides itself.
        Assert.Equal(2, closed);
        Assert.True(plain.Visible);
        Assert.False(main.Visible);
    }

    [Fact]
    public void ViewHideToggleShowsTheWidgetBesideItsParent()
    {
        GuiWidget parent = T.Widget(1, 1, true);
        parent.X = 50;
        parent.Y = 60;
        GuiToggleButton button = new GuiToggleButton(T.Img(20, 10), T.Img(20, 10));
        button.X = 5;
        button.Y = 30;
        parent.Add(button);
        GuiWidget child = new GuiWidget(T.Img(100, 80), 1, 1);
        child.ConnectViewHideToggle(button);
        child.AddCloseButton(T.Img(14, 14), T.Img(14, 14));
        int selects = 0;
        child.Select += delegate { selects++; };

        // 57, 92 is the parent at (50, 60) plus the button at (5, 30) plus (2, 2), so the click
        // lands inside the button and turns it on.
        T.Click(parent, 57, 92);
        Assert.True(child.Visible);
        // The child opens at X 150, the parent's 50 plus 100, and at the parent's Y of 60; showing
        // it also raises Select once.
        Assert.Equal(new Point(150, 60), new Point(child.X, child.Y));
        Assert.Equal(1, selects);

        // This hits the child's close button at the same offset as before: 235 = 150 + 85 and 64 =
        // 60 + 4. Closing hides the child and switches the toggle back off.
        T.Click(child, 150 + 100 - 17 + 2, 64);
        Assert.False(child.Visible);
        Assert.False(button.Value);
    }

    [Fact]
    public void CopyPasteAndSyncSendTheEditFieldsData()
    {
        GuiWidget w = T.Widget(2, 1, true);
        w.Name = "Amp";
        Volume v1 = new Volume(1, 1, true);
        Volume v2 = new Volume(1, 2, true);
        GuiEdit edit = new GuiEdit(-80, 12);
        edit.SetType("Gain");
        edit.ConnectData(v1);
        edit.ConnectData(v2);
        w.Add(edit);
        w.AddCopyPasteReset();
        w.AddSync();
        List<DataCopyEventArgs> sent = new List<DataCopyEventArgs>();
        w.CopyPaste += (s, e) => sent.Add(e);

        T.MenuClick(w, "Copy");
        T.MenuClick(w, "Paste");
        T.MenuClick(w, "Sync");
        // Sync issues a copy followed by a paste, so three menu clicks give four events.
        Assert.Equal(new[] { DataCopyType.Copy, DataCopyType.Paste, DataCopyType.Copy, DataCopyType.Paste }, sent.ConvertAll(e => e.Command).ToArray());
        // The widget's Name travels with each event.
        Assert.Equal("Amp", sent[0].Name);
        // Copy takes the displayed channel, paste every active one.
        Assert.Equal(new List<DataType> { v1 }, sent[0].Data);
        Assert.Equal(new List<DataType> { v1, v2 }, sent[1].Data);
    }

    [Fact]
    public void ResetSetsEveryElementBackToItsDefault()
    {
        GuiWidget w = T.Widget(2, 1, true);
        Volume v1 = new Volume(1, 1, true);
        Volume v2 = new Volume(1, 2, true);
        List<DataType> volumes = new List<DataType> { v1, v2 };
        GuiEdit edit = new GuiEdit(-80, 12);
        edit.SetType("Gain");
        edit.ConnectData(volumes);
        // SetInitialValue sets the default that Reset restores, so both channels end at -10 even
        // though only v1 was changed to 3.
        edit.SetInitialValue(-10);
        GuiToggleButton mute = new GuiToggleButton(T.Img(20, 10), T.Img(20, 10));
        mute.SetType("Mute");
        mute.ConnectData(volumes);
        w.Add(edit);
        w.Add(mute);
        w.AddCopyPasteReset();
        v1.Gain = 3;
        v1.On = true;
        v2.On = true;

        T.MenuClick(w, "Reset");
        Assert.Equal(new[] { -10.0, -10.0 }, new[] { v1.Gain, v2.Gain });
        // The mute toggle's default is off, so Reset clears On on both channels.
        Assert.False(v1.On || v2.On);
    }

    [Fact]
    public void RenameEntriesEditAliasAndChannelNameThroughEditName()
    {
        GuiWidget w = T.Widget(2, 1, true);
        w.SetDict(T.Dict());
        DeviceAlias alias = new DeviceAlias(1, 0, false);
        alias.Name = "Amp";
        ChannelName name = new ChannelName(1, 2, false, ChannelType.Output);
        w.ConnectDeviceInfo(alias);
        w.AddOutputChannelNameList(new List<ChannelName> { name });
        w.AddResetWindowPositions();
        int resets = 0;
        w.ResetWindowPositions += delegate { resets++; };

        // Answer must be armed before each menu click; accepting renames the alias and retitles
        // the window.
        Answer("Stage", true);
        T.MenuClick(w, "Rename device");
        Assert.Equal("Stage", alias.Name);
        Assert.Equal("Stage ID:1", w.Text);

        // Cancelling leaves the name unchanged.
        Answer("Ignored", false);
        T.MenuClick(w, "Rename device");
        Assert.Equal("Stage", alias.Name);

        Answer("Right", true);
        // The entry label comes from the channel list, here output channel 2.
        T.MenuClick(w, "Rename output channel 2");
        Assert.Equal("Right", name.Name);

        // This entry opens no dialog and only raises ResetWindowPositions.
        T.MenuClick(w, "Reset window positions");
        Assert.Equal(1, resets);
    }

    /// <summary>
    /// Answers the next EditName dialog once it is shown.
    /// </summary>
    private static void Answer(string text, bool ok)
    {
        // A Windows Forms timer ticks on the UI thread's message loop, so it can fire while a
        // dialog opened from the menu is pumping messages.
        Timer timer = new Timer();
        timer.Interval = 50;
        timer.Tick += delegate
        {
            foreach (Form f in Application.OpenForms)
            {
                EditName dialog = f as EditName;
                if (dialog == null) continue;
                // Stopping first keeps this timer from answering a later dialog too.
                timer.Stop();
                foreach (Control c in dialog.Controls)
                    if (c is TextBox) c.Text = text;
                ((Button)(ok ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
                return;
            }
        };
        timer.Start();
    }

    private static ChannelSwitch[] switches(GuiWidget w, int count)
    {
        ChannelSwitch[] cs = new ChannelSwitch[count];
        for (int i = 0; i < count; i++)
        {
            // Switch i spans X 10 + 60i to 60 + 60i, so channel 3 covers 130 to 180 and channel 4
            // covers 190 to 240. The three distinct colours let a rendered pixel show which state
            // is drawn.
            cs[i] = new ChannelSwitch(T.Img(50, 15, Color.Red), T.Img(50, 15, Color.Lime), T.Img(50, 15, Color.Blue), i + 1, true);
            cs[i].X = 10 + i * 60;
            cs[i].Y = 20;
            w.Add(cs[i]);
        }
        return cs;
    }

    private static bool[] values(ChannelSwitch[] cs)
    {
        return System.Array.ConvertAll(cs, c => c.Value);
    }

    [Fact]
    public void ChannelSwitchesShowAndLinkChannels()
    {
        // The false last argument turns off the classic two-channel mode checked in the next test,
        // so a plain click selects one channel.
        GuiWidget w = new GuiWidget(T.Img(300, 80), 4, 1, false);
        w.Visible = true;
        ChannelSwitch[] cs = switches(w, 4);

        T.Click(w, 135, 25);
        Assert.Equal(new[] { false, false, true, false }, values(cs));
        // (160, 21) lies inside channel 3's switch, which is drawn blue once active.
        Assert.Equal(Color.Blue.ToArgb(), T.Render(w, 300, 80).GetPixel(160, 21).ToArgb());

        T.CtrlClick(() => T.Click(w, 195, 25));
        Assert.Equal(new[] { false, false, true, true }, values(cs));
        // Each link byte reads as a bit mask where bit n - 1 is channel n: 12 = 4 + 8 marks
        // channels 3 and 4 as linked.
        Assert.Equal(new byte[] { 0, 0, 12, 12 }, w.GetLinkBuf());

        T.Click(w, 15, 25);
        Assert.Equal(new[] { true, false, false, false }, values(cs));
        // Clicking a linked channel activates its whole group.
        T.Click(w, 195, 25);
        Assert.Equal(new[] { false, false, true, true }, values(cs));

        // Ctrl+click on an active linked channel unlinks it from the others.
        T.CtrlClick(() => T.Click(w, 195, 25));
        Assert.Equal(new[] { false, false, false, true }, values(cs));
        // With channel 4 unlinked, channel 3 stands alone, no group is left and every byte is
        // zero.
        Assert.Equal(new byte[4], w.GetLinkBuf());

        GuiWidget other = new GuiWidget(T.Img(300, 80), 4, 1, false);
        ChannelSwitch[] cs2 = switches(other, 4);
        // 3 = 1 + 2 links channels 1 and 2. Loading the buffer also makes that group active, and
        // GetLinkBuf returns the same bytes.
        other.SetLinkBuf(new byte[] { 3, 3, 0, 0 });
        Assert.Equal(new[] { true, true, false, false }, values(cs2));
        Assert.Equal(new byte[] { 3, 3, 0, 0 }, other.GetLinkBuf());
    }

    [Fact]
    public void ClassicTwoChannelModeKeepsBothActiveUntilCtrlClick()
    {
        GuiWidget w = new GuiWidget(T.Img(300, 80), 2, 1, true);
        ChannelSwitch[] cs = switches(w, 2);
        Assert.Equal(new[] { true, true }, values(cs));

        // 75 hits channel 2; in classic mode a plain click keeps both channels active.
        T.Click(w, 75, 25);
        Assert.Equal(new[] { true, true }, values(cs));
        // Ctrl+click splits the pair, leaving only the clicked channel; a second Ctrl+click on
        // channel 1 joins them again.
        T.CtrlClick(() => T.Click(w, 75, 25));
        Assert.Equal(new[] { false, true }, values(cs));
        T.CtrlClick(() => T.Click(w, 15, 25));
        Assert.Equal(new[] { true, true }, values(cs));
    }

    [Fact]
    public void ChannelStatusRules()
    {
        ChannelStatus s = new ChannelStatus(4, false);
        // 5 = 1 + 4 links channels 1 and 3, which become the active ones.
        s.SetLinkBuf(new byte[] { 5, 0, 5, 0 });
        Assert.Equal(new[] { true, false, true, false }, new[] { s.GetChannelStatus(1), s.GetChannelStatus(2), s.GetChannelStatus(3), s.GetChannelStatus(4) });
        // A channel number beyond the count reports active.
        Assert.True(s.GetChannelStatus(9));
        // Link2Ch reads false for this four-channel status.
        Assert.False(s.Link2Ch);

        ChannelStatus two = new ChannelStatus(2, false);
        two.SetDisplayedChannel(2);
        two.Link2Ch = false;
        // Without the two-channel link, only the displayed channel 2 is active; turning Link2Ch
        // back on is stored and read back.
        Assert.Equal(new[] { false, true }, new[] { two.GetChannelStatus(1), two.GetChannelStatus(2) });
        two.Link2Ch = true;
        Assert.True(two.Link2Ch);
    }
}
