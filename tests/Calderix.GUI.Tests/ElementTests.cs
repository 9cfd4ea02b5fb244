/*
 * Exercises the drawn GUI elements: buttons and their volume and relay actions, text formatting
 * per data type, status lamps, LED bars, filter and dynamics graphs, scrollbars, bevels, images
 * and the OSD. Each test connects data objects to an element, changes the data or presses the
 * element, and then checks the data, the element's text or pixels of a rendered bitmap. Loose
 * colour tests and a 5x5 pixel search let the curve checks tolerate antialiasing and rounding of
 * curve positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Calderix.Communication.Types;
using Calderix.GUI;
using Xunit;

public class ElementTests
{
    /// <summary>
    /// Puts a 20x10 button at (10, 30), so points such as (12, 32) fall inside it and (90, 70)
    /// outside; the type string selects the button's action on the connected data.
    /// </summary>
    private static GuiButton button(GuiWidget w, string type, params DataType[] data)
    {
        GuiButton b = new GuiButton(T.Img(20, 10), T.Img(20, 10));
        b.SetType(type);
        b.X = 10;
        b.Y = 30;
        b.ConnectData(new List<DataType>(data));
        w.Add(b);
        return b;
    }

    [Fact]
    public void ButtonClickRaisesClickedOnceOnReleaseOverIt()
    {
        GuiWidget w = T.Widget(1, 1, true);
        GuiButton b = button(w, "");
        int clicks = 0;
        b.Clicked += delegate { clicks++; };
        T.Click(w, 12, 32);
        // A press and release at the same inside point counts as exactly one click.
        Assert.Equal(1, clicks);
        T.Down(w, 12, 32);
        T.Up(w, 90, 70);
        // A press inside with a release at (90, 70), outside the button, adds no click.
        Assert.Equal(1, clicks);
        // A border around an image without an opaque pixel still draws.
        b.DrawBorder = true;
        T.Render(w, 100, 80);
    }

    [Fact]
    public void VolumeButtonsStepOneDecibelAndRepeatWhileHeld()
    {
        GuiWidget w = T.Widget(1, 1, true);
        Volume v = new Volume(1, 1, true);
        GuiButton up = button(w, "VolumeUp", v);
        T.Click(w, 12, 32);
        // One click on a VolumeUp button raises the gain from 0 by 1 dB.
        Assert.Equal(1, v.Gain);

        GuiWidget w2 = T.Widget(1, 1, true);
        GuiButton down = button(w2, "VolumeDown", v);
        down.Repeat = 20;
        int clicks = 0;
        down.Clicked += delegate { clicks++; };
        T.Down(w2, 12, 32);
        // The press alone writes nothing; the gain drops by 1 dB with each Clicked, so after the
        // hold it equals minus the click count.
        Assert.Equal(0, v.Gain);
        T.Pump(300);
        T.Up(w2, 12, 32);
        Assert.True(clicks >= 2);
        Assert.Equal(-clicks, v.Gain);
        T.Pump(100);
        // After release, further pumping adds no more steps.
        Assert.Equal(-clicks, v.Gain);
        // Released before the first tick, the press still counts as a click.
        down.Repeat = 10000;
        clicks = 0;
        T.Click(w2, 12, 32);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void RelaisIsHeldWhilePressed()
    {
        GuiWidget w = T.Widget(1, 1, true);
        Relais relais = new Relais(1, 0, false);
        button(w, "", relais);
        T.Down(w, 12, 32);
        // While pressed, the relay holds Time 1000 and Function 2; the release clears both to 0,
        // even though it happens outside the button.
        Assert.Equal(new[] { 1000, 2 }, new[] { relais.Time, relais.Function });
        T.Up(w, 90, 70);
        Assert.Equal(new[] { 0, 0 }, new[] { relais.Time, relais.Function });
    }

    [Fact]
    public void TextShowsEachDataType()
    {
        Controls controls = new Controls(1, 0, false);
        GuiText temperature = new GuiText("");
        temperature.TextType = GuiElementBase.GuiTextType.Temperature;
        GuiText contact = new GuiText("");
        contact.TextType = GuiElementBase.GuiTextType.InputContact;
        contact.SetIndex(3);
        GuiText voltage = new GuiText("");
        voltage.TextType = GuiElementBase.GuiTextType.Voltage;
        foreach (GuiText t in new[] { temperature, contact, voltage }) t.ConnectData(controls);

        controls.Temperature = 41.2;
        // The temperature shows n/a until TemperatureValid is set, whatever value is stored; once
        // valid it shows one decimal with °C.
        Assert.Equal("Temperature: n/a", temperature.Text);
        controls.TemperatureValid = true;
        Assert.Equal("Temperature: 41.2°C", temperature.Text);
        controls.InputStatArray = new[] { false, false, true, false, false, false, false, false };
        // SetIndex(3) reads InputStatArray[2], so contact numbers count from 1, and true shows as
        // closed.
        Assert.Equal("Input contact 3: closed", contact.Text);
        controls.Voltage = 48;
        Assert.Equal("Voltage: 48 V", voltage.Text);
        contact.SetIndex(4);
        controls.Voltage = 200;
        Assert.Equal("Input contact 4: open", contact.Text);
        // A voltage of 200 shows n/a where 48 showed its value; the same Controls change also
        // refreshes the contact text, which now reads entry 3 (false, open).
        Assert.Equal("Voltage: n/a", voltage.Text);
        contact.SetIndex(9);
        controls.Voltage = 1;
        // Index 9 lies past the eight input entries, so the text becomes Error.
        Assert.Equal("Error", contact.Text);

        GuiText text = new GuiText("");
        OperatingTime time = new OperatingTime(1, 0, false);
        SpeakerPresetName speakerPreset = new SpeakerPresetName(1, 2, false);
        CurrentSpeakerPresetName speaker = new CurrentSpeakerPresetName(1, 1, false);
        CurrentAmplifierPreset ampPreset = new CurrentAmplifierPreset(1, 1, false);
        CurrentPresetName preset = new CurrentPresetName(1, 0, false);
        ChannelName name = new ChannelName(1, 1, false, ChannelType.Output);
        JalsatiaAmpTemperature ampTemperature = new JalsatiaAmpTemperature(1, 0, false);
        BitterAmpLoadImpedance load = new BitterAmpLoadImpedance(1, 0, false);
        DeviceStatusDataType net = new DeviceStatusDataType(1, 0, false);
        Volume volume = new Volume(1, 1, false);
        // A single text is bound to ten different types, and it shows the format of whichever
        // connected object changed last.
        text.ConnectData(new List<DataType> { time, speakerPreset, speaker, ampPreset, preset, name, ampTemperature, load, net, volume });

        time.Minutes = 1505;
        // 1505 minutes is 25 h and 5 min, with the minutes padded to two digits.
        Assert.Equal("Operating time: 25 h 05 min", text.Text);
        speakerPreset.Name = "Sub";
        // The speaker preset text takes its channel number, 2, from the data object's constructor.
        Assert.Equal("Channel 2: Sub", text.Text);
        speaker.NameDisplay = "Top";
        Assert.Equal("Channel 1: Top", text.Text);
        ampPreset.Name = "Install";
        Assert.Equal("Channel 1: Install", text.Text);
        preset.Nr = 4;
        preset.Name = "Live";
        Assert.Equal("Preset 4 - Live", text.Text);
        name.Name = "Left";
        Assert.Equal("Left", text.Text);
        ampTemperature.TempCh1 = 40;
        ampTemperature.TempCh2 = 45;
        Assert.Equal("Temperature: Ch1 40°C    Ch2 45°C", text.Text);
        load.ImpCh1 = 8;
        load.ValidCh1 = true;
        // Channel 2 has no valid flag set, so it shows n/a; the trailing spaces are part of the
        // expected format.
        Assert.Equal("Load impedance: Ch1 8  Ch2 n/a    ", text.Text);
        net.StatusId = 1;
        Assert.Equal("Calderix-Net: Wait...", text.Text);
        net.StatusId = 2;
        Assert.Equal("Calderix-Net: Offline", text.Text);
        net.StatusId = 0;
        Assert.Equal("Calderix-Net: Online", text.Text);
        net.StatusId = 7;
        // StatusId 0, 1 and 2 map to Online, Wait... and Offline; any other id shows n/a.
        Assert.Equal("Calderix-Net: n/a", text.Text);
        volume.Gain = 3.2;
        Assert.Equal("+3.2 dB ", text.Text);
        volume.Gain = -6;
        // Gains show one decimal with an explicit sign and a trailing space, so 3.2 becomes +3.2
        // and -6 becomes -6.0.
        Assert.Equal("-6.0 dB ", text.Text);
    }

    /// <summary>
    /// Returns one rendered pixel as ARGB, so it can be compared with Color.ToArgb values.
    /// </summary>
    private static int pixel(GuiElementBase e, int w, int h, int x, int y)
    {
        return T.Render(e, w, h).GetPixel(x, y).ToArgb();
    }

    [Fact]
    public void StatusLampFollowsAmpStateAndProtection()
    {
        Controls controls = new Controls(1, 0, false);
        GuiStatus lamp = new GuiStatus(T.Img(10, 10, Color.Red), T.Img(10, 10, Color.Lime), 3);
        lamp.ConnectData(new List<DataType> { controls });
        controls.AmpStatArray = new[] { false, false, true, false, false, false, false, false };
        // Index 3 reads AmpStatArray[2], counting from 1 as the contact text does: true shows the
        // second, lime image, and all false shows the first, red one.
        Assert.Equal(Color.Lime.ToArgb(), pixel(lamp, 10, 10, 5, 5));
        controls.AmpStatArray = new bool[8];
        Assert.Equal(Color.Red.ToArgb(), pixel(lamp, 10, 10, 5, 5));

        BittnerAmpStatus amp = new BittnerAmpStatus(1, 0, false);
        GuiStatus ch2 = new GuiStatus(T.Img(10, 10, Color.Red), T.Img(10, 10, Color.Lime), 2);
        ch2.ConnectData(new List<DataType> { amp });
        amp.ProtectCh1 = true;
        Assert.Equal(Color.Lime.ToArgb(), pixel(ch2, 10, 10, 5, 5));
        amp.ProtectCh2 = true;
        // For index 2, protection on channel 1 alone keeps the lamp lime, and protection on
        // channel 2 turns it red.
        Assert.Equal(Color.Red.ToArgb(), pixel(ch2, 10, 10, 5, 5));
    }

    [Fact]
    public void LedBarShowsTheImageOfTheHighestThresholdBelowTheLevel()
    {
        List<GuiLedBarImage> images = new List<GuiLedBarImage>
        {
            new GuiLedBarImage(T.Img(10, 10, Color.Red), -40),
            new GuiLedBarImage(T.Img(10, 10, Color.Lime), -20),
            new GuiLedBarImage(T.Img(10, 10, Color.Blue), 0),
        };
        Signals signals = new Signals(1, 0, false);
        // The last argument picks the signal array entry: this bar reads entry 1, and the framed
        // bar below reads entry 0.
        GuiLedBar bar = new GuiLedBar(null, images, 1);
        bar.ConnectData(signals);
        int[] levels = { 0, -10 };
        signals.SignalArray = levels;
        // Entry 1 is -10, and the highest threshold not above it is -20, so the lime image shows.
        Assert.Equal(Color.Lime.ToArgb(), pixel(bar, 10, 10, 5, 5));
        // The device may fill the same array with new levels and hand it in again.
        levels[1] = 5;
        signals.SignalArray = levels;
        // 5 reaches the 0 threshold, so the blue image shows; the bar must react even though the
        // same array object was passed again.
        Assert.Equal(Color.Blue.ToArgb(), pixel(bar, 10, 10, 5, 5));
        signals.SignalArray = new[] { 0, -50 };
        // -50 is below every threshold, so no level image is drawn and the pixel is fully
        // transparent, ARGB 0.
        Assert.Equal(0, pixel(bar, 10, 10, 5, 5));

        GuiLedBar framed = new GuiLedBar(T.Img(20, 20, Color.Gray), images, 0);
        framed.ConnectData(signals);
        signals.SignalArray = new[] { -30 };
        Bitmap b = T.Render(framed, 20, 20);
        // At -30 the -40 image (red) shows in the centre, while the corner pixel still shows the
        // gray background.
        Assert.Equal(Color.Red.ToArgb(), b.GetPixel(10, 10).ToArgb());
        Assert.Equal(Color.Gray.ToArgb(), b.GetPixel(2, 2).ToArgb());
    }

    /// <summary>
    /// Whether some pixel within 2 px of (x, y) passes the test.
    /// </summary>
    internal static bool near(Bitmap b, int x, int y, Func<Color, bool> test)
    {
        // Scans the 5x5 square around (x, y), skipping points outside the bitmap, so curve checks
        // tolerate a couple of pixels of rounding.
        for (int i = x - 2; i <= x + 2; i++)
            for (int j = y - 2; j <= y + 2; j++)
                if (i >= 0 && j >= 0 && i < b.Width && j < b.Height && test(b.GetPixel(i, j))) return true;
        return false;
    }

    /// <summary>
    /// The colour classes are loose, so antialiased curve pixels still match; grey requires equal
    /// channels between 90 and 110.
    /// </summary>
    internal static bool red(Color c) { return c.A > 100 && c.R > 150 && c.G < 60 && c.B < 60; }
    private static bool green(Color c) { return c.A > 100 && c.G > 150 && c.R < 130 && c.B < 60; }
    private static bool grey(Color c) { return c.A > 50 && c.R == c.G && c.G == c.B && c.R >= 90 && c.R <= 110; }

    /// <summary>
    /// A +6 dB filter at 1 kHz on channel 1, switched on.
    /// </summary>
    internal static Filter peak()
    {
        // SetGain also switches the filter on, as the first model test shows, so this curve is
        // drawn with its peak.
        Filter f = new Filter(1, 1, true);
        f.Freq = 1000;
        f.Q = 1.4;
        f.SetGain(6);
        return f;
    }

    [Fact]
    public void GraphDrawsTheFilterCurvePerChannelAndRedrawsOnChange()
    {
        GuiGraph graph = new GuiGraph(2);
        graph.Width = 201;
        graph.Height = 101;
        Filter f = peak();
        graph.ConnectData(f);
        graph.ConnectData(new Filter(1, 2, true));

        // 1 kHz lies at 200 * 2 / log10(2000) = 121 px; +6 dB at a quarter of the height, 0 dB
        // in the middle.
        Bitmap b = T.Render(graph, 201, 101);
        Assert.True(near(b, 121, 25, red));
        Assert.False(near(b, 121, 50, red));
        // The flat channel-2 filter is drawn green along the 0 dB line, and channel 1 is drawn
        // red.
        Assert.True(near(b, 121, 50, green));
        // Rendering clears Update, and a data change sets it again, as the next assert shows.
        Assert.False(graph.Update);

        // -6 dB moves the 1 kHz point to three quarters of the height, mirroring the +6 dB peak
        // around the middle.
        f.Gain = -6;
        Assert.True(graph.Update);
        b = T.Render(graph, 201, 101);
        Assert.True(near(b, 121, 75, red));
        Assert.False(near(b, 121, 25, red));

        Xover xover = new Xover(1, 1, true);
        xover.Frequency = 1000;
        xover.Type = XoverType.Butterworth;
        graph.ConnectData(xover);
        f.On = false;
        xover.On = true;
        b = T.Render(graph, 201, 101);
        // A Butterworth crossover is 6 dB down at its frequency, like the -6 dB filter was.
        Assert.True(near(b, 121, 75, red));
        // At 150 px, away from the crossover frequency, the channel-1 curve is no longer on the 0
        // dB line.
        Assert.False(near(b, 150, 50, red));

        // Only channel 1 has a name; a reset drops it, so it can be joined again.
        ChannelName name = new ChannelName(1, 1, false, ChannelType.Output);
        name.Name = "Left";
        graph.ConnectData(name);
        T.Render(graph, 201, 101);
        graph.ResetConnectedData();
        // The name is connected again right after the reset, and this must succeed.
        graph.ConnectData(name);
    }

    [Fact]
    public void GroupGraphDrawsTheLastCurveInTheMainColour()
    {
        GuiGraph graph = new GuiGraph(1);
        graph.Width = 201;
        graph.Height = 101;
        graph.SetIsGroup();
        Filter f = peak();
        graph.ConnectDataList(new List<DataType> { f });
        graph.ConnectDataList(new List<DataType> { new Filter(2, 1, true) });
        Bitmap b = T.Render(graph, 201, 101);
        Assert.True(near(b, 121, 25, grey));
        Assert.True(near(b, 121, 50, red));
        // The first connected list is drawn grey with its +6 dB peak, and the last one, a flat
        // filter, is drawn red on the 0 dB line.
        Assert.False(near(b, 121, 25, red));
    }

    [Fact]
    public void DynamicGraphDrawsTheCompressorAndLimiterCurve()
    {
        GuiGraphDynamic graph = new GuiGraphDynamic(1);
        graph.Width = 116;
        graph.Height = 116;
        Dynamic d = new Dynamic(1, 1, true);
        DynamicGain gain = new DynamicGain(1, 1, true);
        d.Compress = -20;
        d.Ratio = 4;
        d.Limit = -10;
        graph.ConnectData(d);
        graph.ConnectData(gain);

        // One pixel per dB: input x lies at x + 90, output y at 25 - y.
        Bitmap b = T.Render(graph, 116, 116);
        // While the compressor is off, the curve is the identity line, so 0 dB in gives 0 dB out
        // at (90, 25).
        Assert.True(near(b, 90, 25, red));
        d.On = true;
        Assert.True(graph.Update);
        b = T.Render(graph, 116, 116);
        // -30 in lies below the -20 threshold and passes unchanged: (60, 55).
        Assert.True(near(b, 60, 55, red));
        // -12 in is 8 dB over the threshold, which ratio 4 cuts to 2, giving -18 out: y = 25 + 18
        // = 43.
        Assert.True(near(b, 78, 43, red));
        // +15 in would come out above the limit, so the output stops at -10: y = 35.
        Assert.True(near(b, 105, 35, red));
        Assert.False(near(b, 90, 25, red));
        gain.Gain = 5;
        b = T.Render(graph, 116, 116);
        // The 5 dB make-up gain lifts the limited output from -10 to -5: y = 30.
        Assert.True(near(b, 105, 30, red));
    }

    [Fact]
    public void ScrollbarThumbMovesOnItsAxisWithinRange()
    {
        GuiScrollbar bar = new GuiScrollbar(T.Img(10, 10), T.Img(20, 10), T.Img(20, 10), true);
        bar.X = 30;
        bar.Y = 5;
        bar.SetRange(200);
        int clicks = 0;
        bar.Clicked += delegate { clicks++; };
        T.Down(bar, 35, 8);
        T.Move(bar, 100, 50);
        // The thumb starts at X 30; a 65 px move right puts it at 95, while the 42 px vertical
        // move is ignored on a horizontal bar.
        Assert.Equal(new Point(95, 5), new Point(bar.X, bar.Y));
        T.Move(bar, 0, 8);
        Assert.Equal(30, bar.X);
        T.Move(bar, 500, 8);
        // X is clamped between its starting 30 and the SetRange value of 200.
        Assert.Equal(200, bar.X);
        T.Up(bar, 205, 8);
        Assert.Equal(1, clicks);
        T.Down(bar, 205, 8);
        T.Up(bar, 0, 0);
        // The release at (205, 8) lies over the thumb, now at 200, and raises Clicked; the release
        // at (0, 0) is off it and raises none.
        Assert.Equal(1, clicks);

        GuiScrollbar vertical = new GuiScrollbar(T.Img(10, 10), T.Img(10, 20), T.Img(10, 20), false);
        vertical.X = 5;
        vertical.Y = 30;
        vertical.SetRange(100);
        T.Down(vertical, 8, 35);
        T.Move(vertical, 60, 300);
        // On a vertical bar only Y follows the pointer, and it is clamped to the range of 100, so
        // the 300 px move stops at 100.
        Assert.Equal(new Point(5, 100), new Point(vertical.X, vertical.Y));
    }

    [Fact]
    public void BevelImageAndOsdDraw()
    {
        Bitmap source = new Bitmap(10, 10);
        using (Graphics g = Graphics.FromImage(source))
        {
            g.FillRectangle(Brushes.Red, 0, 0, 5, 5);
            g.FillRectangle(Brushes.Lime, 5, 0, 5, 5);
            g.FillRectangle(Brushes.Blue, 0, 5, 5, 5);
            g.FillRectangle(Brushes.Yellow, 5, 5, 5, 5);
        }
        // Each 5x5 quadrant of the source ends up in the matching corner of the 40x30 result.
        GuiBevel bevel = new GuiBevel(source, 0, 0, 40, 30);
        Bitmap b = T.Render(bevel, 40, 30);
        Assert.Equal(Color.Red.ToArgb(), b.GetPixel(2, 2).ToArgb());
        Assert.Equal(Color.Lime.ToArgb(), b.GetPixel(37, 2).ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(2, 27).ToArgb());
        Assert.Equal(Color.Yellow.ToArgb(), b.GetPixel(37, 27).ToArgb());
        // Edges repeat the source pixels just past the corner.
        Assert.Equal(Color.Lime.ToArgb(), b.GetPixel(20, 2).ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(2, 15).ToArgb());
        Assert.Equal(Color.Yellow.ToArgb(), b.GetPixel(20, 27).ToArgb());

        GuiImage image = new GuiImage(T.Img(20, 10, Color.Lime));
        image.X = 5;
        image.Y = 5;
        Assert.Equal(new Size(20, 10), image.Dimensions.Size);
        // The image keeps its own 20x10 size wherever it is placed, and pixel (15, 10) lies inside
        // it at offset (5, 5).
        Assert.Equal(Color.Lime.ToArgb(), pixel(image, 30, 20, 15, 10));

        TestPanel p = new TestPanel();
        p.Zoom = 3;
        GuiOSD osd = new GuiOSD("OSD", Color.Red);
        osd.X = 10;
        osd.Y = 10;
        p.AddOSD(osd);
        b = p.Paint();
        int inside = 0, outside = 0;
        for (int x = 0; x < 200; x++)
            for (int y = 0; y < 120; y++)
                if (red(b.GetPixel(x, y)))
                {
                    if (x < 60 && y < 32) inside++;
                    else outside++;
                }
        Assert.True(inside > 10);
        // With zoom 3, every red OSD pixel must fall within the top-left 60 by 32 pixels, and more
        // than ten of them must be there.
        Assert.Equal(0, outside);
    }
}
