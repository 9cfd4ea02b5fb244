/*
 * Tests how faders, edit fields and knobs write to and follow device data. Drags, typed keys,
 * arrow keys, the wheel and the clipboard must turn into writes on the active channels only.
 * Values are clamped to the control's range and shown in the format of the edit type. Data changes
 * must move the controls back, and group controls work with relative deltas across several
 * volumes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calderix.Communication.Types;
using Calderix.GUI;
using Xunit;

public class FaderEditAdjustTests
{
    /// <summary>
    /// A two-channel widget showing channel 1 alone, as an unlinked device window does.
    /// </summary>
    private static GuiWidget window()
    {
        GuiWidget w = new GuiWidget(T.Img(300, 250), 2, 1, false);
        w.Visible = true;
        return w;
    }

    [Fact]
    public void FaderDragWritesGainOnlyOnActiveChannels()
    {
        GuiWidget w = window();
        Volume v1 = new Volume(1, 1, true), v2 = new Volume(1, 2, true);
        Routing r1 = new Routing(1, 1, true), r2 = new Routing(1, 2, true);
        Filter f1 = new Filter(1, 1, true), f2 = new Filter(1, 2, true);
        Generator g1 = new Generator(1, 1, true), g2 = new Generator(1, 2, true);
        GuiFader fader = new GuiFader(T.Img(19, 21), T.Img(19, 21), 100, 20, 150, -50, 50, false);
        fader.ConnectData(new List<DataType> { v1, v2, r1, r2, f1, f2, g1, g2 });
        w.Add(fader);
        // On this linear -50..50 fader, gain 0 puts the knob at Y 100.
        Assert.Equal(100, fader.Y);

        T.Drag(w, 25, 105, 25, 85);
        // A 20 px drag up is +20 dB at one pixel per dB, written to all four channel-1 types;
        // rounding absorbs float error.
        Assert.Equal(new[] { 20.0, 20.0, 20.0, 20.0 }, Array.ConvertAll(new[] { v1.Gain, r1.Gain, f1.Gain, g1.Gain }, g => Math.Round(g, 3)));
        Assert.True(f1.On);
        Assert.Equal(new[] { 0.0, 0.0, 0.0, 0.0 }, new[] { v2.Gain, r2.Gain, f2.Gain, g2.Gain });
        // Channel 2 is not shown in this window, so its data keeps 0 and its filter stays off,
        // while the drag switches the channel-1 filter on.
        Assert.False(f2.On);
    }

    [Fact]
    public void DataMovesTheKnobOnLinearAndLogScales()
    {
        GuiWidget w = window();
        Volume v = new Volume(1, 1, true);
        GuiFader linear = new GuiFader(T.Img(19, 21), T.Img(19, 21), 100, 20, 150, -50, 50, false);
        GuiFader log = new GuiFader(T.Img(19, 21), T.Img(19, 21), 146, 20, 200, -60, 10, true);
        linear.ConnectData(v);
        log.ConnectData(v);
        w.Add(linear);
        w.Add(log);

        v.Gain = -30;
        // The linear fader follows Y = 100 - gain, so -30 gives 130 and 5 gives 95; the log fader
        // maps the same gains to 164 and 90.
        Assert.Equal(130, linear.Y);
        Assert.Equal(164, log.Y);
        v.Gain = 5;
        Assert.Equal(95, linear.Y);
        Assert.Equal(90, log.Y);

        // Data of a channel that is not shown leaves the knob alone.
        Volume hidden = new Volume(1, 2, true);
        log.ConnectData(hidden);
        hidden.Gain = -60;
        Assert.Equal(90, log.Y);
    }

    [Fact]
    public void RelativeGroupFaderMovesEachVolumeByTheDelta()
    {
        Volume v1 = new Volume(1, 1, true), v2 = new Volume(1, 2, true);
        v1.Gain = -10;
        v2.Gain = -20;
        List<DataType> volumes = new List<DataType> { v1, v2 };
        GuiFader fader = new GuiFader(T.Img(19, 21), T.Img(19, 21), 100, 20, 150, -80, 12, false);
        fader.EnableRelative(T.Img(19, 21), T.Img(19, 21));
        GuiEdit edit = new GuiEdit(-80, 12);
        edit.SetType("Gain");
        edit.EnableRelative(T.Img(30, 15));
        fader.ConnectEditField(edit);
        edit.ConnectFader(fader);
        fader.SetIsGroup();
        edit.SetIsGroup();
        fader.ConnectData(volumes);
        edit.ConnectData(volumes);
        fader.InitFromConnectedData();
        edit.InitFromConnectedData();
        // The relative range is the set of deltas that keeps every volume within -80..12: 12 -
        // (-10) = 22 at the top and -80 - (-20) = -60 at the bottom; the value starts at 0.
        Assert.Equal(new[] { 22f, -60f, 0f }, new[] { fader.MaxValue, fader.MinValue, fader.Value });
        Assert.Equal("0.0", edit.Text);

        T.Drag(fader, 25, fader.Y + 5, 25, fader.Y - 5);
        double delta = v1.Gain + 10;
        Assert.True(delta > 5);
        // Both volumes moved by the same delta from their own starting gains.
        Assert.Equal(delta, v2.Gain + 20, 6);
        // The edit field shows the applied delta with an explicit sign and one decimal, in
        // invariant culture.
        Assert.Equal("+" + delta.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture), edit.Text);
    }

    /// <summary>
    /// Places the field at (10, 30), so (12, 32) lies inside it, and loads its text from the data
    /// before returning.
    /// </summary>
    private static GuiEdit edit(GuiWidget w, string type, double min, double max, params DataType[] data)
    {
        GuiEdit e = new GuiEdit(min, max);
        e.SetType(type);
        e.X = 10;
        e.Y = 30;
        e.ConnectData(new List<DataType>(data));
        w.Add(e);
        e.InitFromConnectedData();
        return e;
    }

    /// <summary>
    /// Turns a string into key presses, so theory strings like "2k5" or "-99" can be typed.
    /// </summary>
    private static void type(GuiElementBase e, string text)
    {
        foreach (char c in text)
        {
            if (c == '.') T.Key(e, Keys.Decimal);
            else if (c == '-') T.Key(e, Keys.Subtract);
            else if (c == 'k') T.Key(e, Keys.K);
            else T.Key(e, Keys.D0 + (c - '0'));
        }
    }

    [Theory]
    [InlineData("Gain", -80, 12, "-20", "Volume", "Gain", -20, "-20.0")]
    [InlineData("Q", 0.1, 10, "2.5", "Filter", "Q", 2.5, "2.5")]
    [InlineData("Freq", 10, 20000, "2k5", "Filter", "Freq", 2500, "2.50k")]
    [InlineData("Freq", 10, 20000, "1.5k", "Xover", "Frequency", 1500, "1.50k")]
    [InlineData("PrecisionTime", 0, 500, "12.5", "SystemDelay", "Delay", 12.5, "12.50")]
    [InlineData("Distance", 0, 500, "10", "SystemDelay", "Delay", 29.1189, "10.00")]
    [InlineData("Limit", -30, 12, "-6", "Dynamic", "Limit", -6, "-6.0")]
    [InlineData("Ratio", 1, 20, "4", "Dynamic", "Ratio", 4, "4.0")]
    [InlineData("Attack", 0, 200, "20", "DynamicTime", "Attack", 20, "20.0")]
    [InlineData("Time", 0, 1000, "150", "GateTime", "Release", 150, "150")]
    public void TypedValueAndEnterWriteTheData(string editType, double min, double max, string keys, string dataType, string property, double expected, string shown)
    {
        GuiWidget w = window();
        Type t = typeof(Volume).Assembly.GetType("Calderix.Communication.Types." + dataType);
        // SystemDelay needs a fourth constructor argument, so it is built directly; the other
        // types are created by reflection with (1, 1, true).
        DataType data = dataType == "SystemDelay"
            ? (DataType)new SystemDelay(1, 1, true, 500)
            : (DataType)Activator.CreateInstance(t, 1, 1, true);
        GuiEdit e = edit(w, editType, min, max, data);

        // The click activates the field; keys typed before it are ignored, as the escape test
        // shows.
        T.Click(w, 12, 32);
        type(e, keys);
        T.Key(e, Keys.Return);
        Assert.Equal(expected, Convert.ToDouble(t.GetProperty(property).GetValue(data)), 3);
        // The typed unit and the stored value can differ: Distance 10 stores 29.1189 in Delay
        // while the field still shows 10.00, and "2k5" stores 2500 and shows 2.50k.
        Assert.Equal(shown, e.Text);
    }

    [Fact]
    public void EscapeBackspaceAndClamping()
    {
        GuiWidget w = window();
        Volume v = new Volume(1, 1, true);
        GuiEdit e = edit(w, "Gain", -80, 12, v);
        T.Click(w, 12, 32);
        type(e, "123");
        T.Key(e, Keys.Back);
        // Backspace removes the last typed character.
        Assert.Equal("12", e.Text);
        T.Key(e, Keys.Escape);
        Assert.Equal("0.0", e.Text);
        // Escape discards the typing, shows the data's value again and writes nothing.
        Assert.Equal(0, v.Gain);
        // Keys reach only an active field.
        type(e, "5");
        Assert.Equal("0.0", e.Text);

        T.Click(w, 12, 32);
        type(e, "20");
        T.Key(e, Keys.Return);
        // 20 is above the maximum of 12 and is clamped to it; -99 is clamped to the minimum of -80
        // below.
        Assert.Equal(12, v.Gain);
        T.Click(w, 12, 32);
        type(e, "-99");
        T.Key(e, Keys.Return);
        Assert.Equal(-80, v.Gain);

        // Enter without typing only closes the field.
        GuiWidget w2 = window();
        Filter f = new Filter(1, 1, true);
        f.Gain = 6.04;
        GuiEdit fe = edit(w2, "Gain", -12, 12, f);
        T.Click(w2, 12, 32);
        T.Key(fe, Keys.Return);
        Assert.Equal(6.04, f.Gain);
        // Enter with nothing typed neither rewrites the gain nor switches the filter on.
        Assert.False(f.On);
    }

    [Fact]
    public void UpDownAndWheelStepPerType()
    {
        GuiWidget w = window();
        Volume v = new Volume(1, 1, true);
        Filter f = new Filter(1, 1, true);
        f.Freq = 1000;
        GateTime gt = new GateTime(1, 1, true);
        GuiEdit gain = edit(w, "Gain", -80, 12, v);
        T.Click(w, 12, 32);
        T.Key(gain, Keys.Up, Keys.Up, Keys.Down);
        // Up, Up, Down steps a gain field by 0.1 dB each, ending at 0.1; a wheel delta of -120
        // then steps down once, back to 0.0.
        Assert.Equal(0.1, v.Gain, 6);
        gain.MouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
        Assert.Equal(0.0, v.Gain, 6);
        T.Key(gain, Keys.Return);

        GuiWidget w2 = window();
        GuiEdit freq = edit(w2, "Freq", 10, 20000, f);
        T.Click(w2, 12, 32);
        T.Key(freq, Keys.Up);
        Assert.Equal(1021, f.Freq);
        // Up on a frequency field takes 1000 to 1021 and switches the filter on.
        Assert.True(f.On);

        GuiWidget w3 = window();
        GuiEdit time = edit(w3, "Time", 0, 1000, gt);
        T.Click(w3, 12, 32);
        T.Key(time, Keys.Up);
        // A time field steps by 1, from 0 to 1.
        Assert.Equal(1, gt.Release);
    }

    [Fact]
    public void DragTurnsTheValueAfterAThreshold()
    {
        GuiWidget w = window();
        Volume v = new Volume(1, 1, true);
        GuiEdit e = edit(w, "Gain", -80, 12, v);
        T.Down(w, 12, 32);
        T.Move(w, 12, 24);
        // An 8 px move stays under the drag threshold, so nothing is written yet.
        Assert.Equal(0, v.Gain);
        T.Move(w, 12, 10);
        T.Move(w, 12, -10);
        T.Up(w, 12, -10);
        // The drag starts from angle 230 of 265 and turns 10 steps: 92 * 240 / 265 - 80.
        Assert.Equal(92.0 * 240 / 265 - 80, v.Gain, 3);
        // 92 * 240 / 265 - 80 is about 3.32, shown as +3.3.
        Assert.Equal("+3.3", e.Text);
    }

    [Fact]
    public void CtrlCCopiesAndCtrlVPastesTheText()
    {
        GuiWidget w = window();
        Volume v = new Volume(1, 1, true);
        v.Gain = -12.5;
        GuiEdit e = edit(w, "Gain", -80, 12, v);
        GuiWidget w2 = window();
        Volume v2 = new Volume(1, 1, true);
        GuiEdit e2 = edit(w2, "Gain", -80, 12, v2);

        T.Click(w, 12, 32);
        e.KeyDown(new KeyEventArgs(Keys.Control | Keys.C));
        T.Click(w2, 12, 32);
        e2.KeyDown(new KeyEventArgs(Keys.Control | Keys.V));
        Assert.Equal(-12.5, v2.Gain);
        // Ctrl+C on the first field and Ctrl+V on the second write -12.5 to the second volume and
        // show it.
        Assert.Equal("-12.5", e2.Text);
    }

    [Fact]
    public void ResetToDefaultWritesTheInitialValueWithoutSwitchingOn()
    {
        GuiWidget w = window();
        Filter f = new Filter(1, 1, true);
        GuiEdit e = edit(w, "Gain", -12, 12, f);
        e.SetInitialValue(-3);
        f.Gain = 6;
        Assert.Equal("+6.0", e.Text);
        e.ResetToDefault();
        Assert.Equal(-3, f.Gain);
        Assert.Equal("-3.0", e.Text);
        // ResetToDefault writes the SetInitialValue value of -3 but, unlike typed entry, leaves
        // the filter off.
        Assert.False(f.On);
    }

    [Fact]
    public void ActiveDataIsTheShownOrTheActiveChannels()
    {
        GuiWidget w = window();
        Volume v1 = new Volume(1, 1, true), v2 = new Volume(1, 2, true);
        Volume other = new Volume(1, 3, false);
        GuiEdit e = edit(w, "Gain", -80, 12, v1, v2, other);
        Assert.Equal(new List<DataType> { v1, other }, e.GetActiveData(false));
        w.SetLinkBuf(new byte[] { 3, 3 });
        Assert.Equal(new List<DataType> { v1, other }, e.GetActiveData(true));
        // With the link buffer set, false adds the linked channel 2, while true still gives only
        // v1 and the other volume.
        Assert.Equal(new List<DataType> { v1, v2, other }, e.GetActiveData(false));

        GuiEdit group = new GuiEdit(-80, 12);
        group.SetIsGroup();
        Volume a = new Volume(2, 1, true), b = new Volume(2, 1, true), c = new Volume(3, 1, true);
        group.ConnectData(new List<DataType> { a, b, c });
        Assert.Equal(new List<DataType> { c }, group.GetActiveData(true));
        Assert.Equal(new List<DataType> { a, b, c }, group.GetActiveData(false));
    }

    [Fact]
    public void KnobDragWritesLinearLogAndScaledValuesAndDataTurnsItBack()
    {
        GuiWidget w = window();
        XperienceSubLevel sub = new XperienceSubLevel(1, 1, true);
        Xover xover = new Xover(1, 1, true);
        Volume v = new Volume(1, 1, true);
        GuiAdjust linear = new GuiAdjust(T.Img(30, 30), T.Img(36, 36), 10, 10, 0, 100, GuiAdjustScale.Lin);
        GuiAdjust log = new GuiAdjust(T.Img(30, 30), T.Img(36, 36), 60, 10, 10, 20000, GuiAdjustScale.Log);
        GuiAdjust scaled = new GuiAdjust(T.Img(30, 30), T.Img(36, 36), 110, 10, -60, 12, GuiAdjustScale.Scaled);
        linear.ConnectData(sub);
        log.ConnectData(xover);
        scaled.ConnectData(v);
        w.Add(linear);
        w.Add(log);
        w.Add(scaled);

        T.Drag(w, 20, 20, 73, 20);
        // The knob turns 265 degrees over its range at one degree per pixel: 53 px of 265 on
        // 0..100 gives 20.
        Assert.Equal(20, sub.SubLevel, 3);
        T.Drag(w, 70, 20, 170, 20);
        Assert.Equal((int)Math.Round(Math.Pow(10, 4.31 * 100 / 265) + 9), xover.Frequency);
        // The log knob maps degrees through a power of ten, and writing to the crossover also
        // switches it on.
        Assert.True(xover.On);
        // Right turns up and down turns back, so this drag stays at the bottom.
        T.Drag(w, 120, 20, 220, 120);
        // Right turns up and down turns back, so the 100 px right and 100 px down cancel and the
        // value stays at the -60 bottom.
        Assert.Equal(-60, v.Gain, 3);
        T.Drag(w, 120, 20, 320, 20);
        Assert.Equal(0, v.Gain, 3);
        // 200 px right gives 0 dB on this scaled knob and switches the volume on.
        Assert.True(v.On);

        sub.SubLevel = 50;
        Assert.Equal(50, linear.Value);
        // A later drag turns from where the data put the knob: 50 is 132.5 degrees, rounded to 132.
        T.Drag(w, 20, 20, 30, 20);
        // Starting from 132 degrees, 10 px more gives 142 degrees, so 100 * 142 / 265, about
        // 53.58.
        Assert.Equal(100 * 142 / 265.0, sub.SubLevel, 3);
    }
}
