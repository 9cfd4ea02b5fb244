/*
 * Checks the toggle-style elements: GuiToggleButton with each toggle type, mixed data, exclusive
 * sets, links and presets, then GuiGroupToggleButton and GuiStatusToggle. Each toggle is placed at
 * 10,30 inside a host widget and clicked through the widget at 12,32, so input takes the same
 * route a panel click would. The assertions check both sides: the flags written into the connected
 * data items, and the toggle's Value or rendered colour when data changes from outside.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Calderix.Communication.Types;
using Calderix.GUI;
using Xunit;

public class ToggleTests
{
    private static GuiToggleButton toggle(GuiWidget w, string type, params DataType[] data)
    {
        // Both images are blank, so these tests read state from Value and the data rather than
        // from pixels.
        GuiToggleButton b = new GuiToggleButton(T.Img(20, 10), T.Img(20, 10));
        b.SetType(type);
        b.X = 10;
        b.Y = 30;
        b.ConnectData(new List<DataType>(data));
        w.Add(b);
        return b;
    }

    /// <summary>
    /// With an empty type string the toggle picks its flag from the data's type. For most types
    /// that is On, but for Standby it is IsStandby and for Locks it is DisplayLock.
    /// </summary>
    [Theory]
    [InlineData("Mute", "Volume", "On")]
    [InlineData("Inv", "Volume", "Inv")]
    [InlineData("Phantom", "Volume", "Phantom")]
    [InlineData("Plus12dB", "Volume", "Plus12dB")]
    [InlineData("Plus24dBMic", "Volume", "Plus24dBMic")]
    [InlineData("Noise", "Generator", "Noise")]
    [InlineData("Sine", "Generator", "Sine")]
    [InlineData("Light", "DisplayLight", "On")]
    [InlineData("Sign", "DisplayLight", "Sign")]
    [InlineData("Inv", "Routing", "Inv")]
    [InlineData("", "Routing", "On")]
    [InlineData("", "Filter", "On")]
    [InlineData("", "Xover", "On")]
    [InlineData("", "Dynamic", "On")]
    [InlineData("", "Gate", "On")]
    [InlineData("GeneratorSwitch", "GeneratorSwitch", "On")]
    [InlineData("", "Standby", "IsStandby")]
    [InlineData("", "Locks", "DisplayLock")]
    [InlineData("", "SlaveSub", "On")]
    [InlineData("", "Mono", "On")]
    [InlineData("", "CardioidSwitch", "On")]
    [InlineData("", "ErrorConfig", "On")]
    public void EachTypeWritesAndReadsItsFlag(string type, string dataType, string property)
    {
        GuiWidget w = T.Widget(1, 1, true);
        // The data class is looked up by name in the assembly that holds Volume and built through
        // its three-argument constructor with 1, 1 and true.
        Type t = typeof(Volume).Assembly.GetType("Calderix.Communication.Types." + dataType);
        DataType data = (DataType)Activator.CreateInstance(t, 1, 1, true);
        GuiToggleButton b = toggle(w, type, data);
        Func<bool> flag = () => (bool)t.GetProperty(property).GetValue(data);

        // The first click sets both the flag and Value, and the second click clears the flag.
        T.Click(w, 12, 32);
        Assert.True(flag());
        Assert.True(b.Value);
        T.Click(w, 12, 32);
        Assert.False(flag());
        // Setting the flag from outside updates Value without any click or render.
        t.GetProperty(property).SetValue(data, true);
        Assert.True(b.Value);
    }

    [Fact]
    public void SpecialFlagsEqualizerMasterSystemDelayAndAmpStandby()
    {
        GuiWidget w = T.Widget(1, 1, true);
        Filter f = ElementTests.peak();
        f.On = false;
        GuiGraph graph = new GuiGraph(1);
        graph.Width = 201;
        graph.Height = 101;
        graph.ConnectData(f);
        GuiToggleButton master = toggle(w, "EqualizerMasterSwitch", f);
        // The master switch switches the filters and shows whether any is on, worked out when drawn.
        T.Click(w, 12, 32);
        Assert.True(f.MasterOn && f.On);
        T.Render(w, 100, 80);
        Assert.True(master.Value);
        // The graph reads the same filter and shows red near 121,25 once the filter is on.
        Assert.True(ElementTests.near(T.Render(graph, 201, 101), 121, 25, ElementTests.red));
        T.Click(w, 12, 32);
        Assert.False(f.MasterOn || f.On);
        T.Render(w, 100, 80);
        Assert.False(master.Value);

        GuiWidget w2 = T.Widget(1, 1, true);
        // One toggle drives two different items: a SystemDelay's On and a BittnerStandby's
        // Standby.
        SystemDelay delay = new SystemDelay(1, 1, true, 100);
        BittnerStandby standby = new BittnerStandby(1, 1, false);
        GuiToggleButton b = toggle(w2, "", delay, standby);
        T.Click(w2, 12, 32);
        Assert.True(delay.On && standby.Standby);
        T.Click(w2, 12, 32);
        Assert.False(delay.On || standby.Standby);
        delay.On = true;
        // Here Value follows the delay's On flag.
        Assert.True(b.Value);
    }

    [Fact]
    public void ShowsOnOnlyWhenEveryRelevantItemIsOn()
    {
        GuiWidget w = T.Widget(2, 1, true);
        Volume v1 = new Volume(1, 1, false), v2 = new Volume(1, 2, false);
        GuiToggleButton b = toggle(w, "Mute", v1, v2);
        // With only v1 on, the button still reads off, because both volumes must be on.
        v1.On = true;
        Assert.False(b.Value);
        v2.On = true;
        Assert.True(b.Value);
        // Clicking a button that reads on switches every connected volume off.
        T.Click(w, 12, 32);
        Assert.False(v1.On || v2.On);
    }

    [Fact]
    public void ExclusiveTogglesSwitchEachOtherOffInWidgetAndPanel()
    {
        GuiWidget w = new GuiWidget(T.Img(200, 80), 1, 1);
        w.Visible = true;
        Routing r1 = new Routing(1, 1, false), r2 = new Routing(1, 1, false);
        GuiToggleButton a = toggle(w, "", r1);
        GuiToggleButton b = new GuiToggleButton(T.Img(20, 10), T.Img(20, 10));
        b.X = 50;
        b.Y = 30;
        b.ConnectData(r2);
        // Toggles that share exclusive number 1 in one widget act as a set, so switching b on
        // switches a's routing off.
        a.Exclusive = b.Exclusive = 1;
        w.Add(b);
        T.Click(w, 12, 32);
        T.Click(w, 52, 32);
        Assert.Equal(new[] { false, true }, new[] { r1.On, r2.On });
        Assert.False(a.Value);

        TestPanel p = new TestPanel();
        Mono m1 = new Mono(1, 1, false), m2 = new Mono(1, 1, false);
        GuiToggleButton c = new GuiToggleButton(T.Img(20, 10), T.Img(20, 10));
        GuiToggleButton d = new GuiToggleButton(T.Img(20, 10), T.Img(20, 10));
        c.ConnectData(m1);
        d.ConnectData(m2);
        d.X = 100;
        // The same rule holds for toggles placed straight on a panel, here with number 2.
        c.Exclusive = d.Exclusive = 2;
        p.Add(c);
        p.Add(d);
        p.Click(5, 5);
        p.Click(105, 5);
        Assert.Equal(new[] { false, true }, new[] { m1.On, m2.On });
    }

    [Fact]
    public void LinkToggleMovesTheLinkedVolumeByTheDeltaButNotOnAGroupWrite()
    {
        GuiWidget w = T.Widget(2, 1, true);
        Link link = new Link(1, 0, false);
        Volume v1 = new Volume(1, 1, true), v2 = new Volume(1, 2, true);
        GuiToggleButton lt = new GuiToggleButton(T.Img(20, 10), T.Img(20, 10));
        lt.SetIsLinkButton();
        // Link id 2 makes the button follow slot 2 of the Link item, the slot that SetLink and
        // GetLink address.
        lt.SetLinkId(2);
        lt.X = 10;
        lt.Y = 30;
        lt.ConnectData(new List<DataType> { link, v1, v2 });
        w.Add(lt);

        link.SetLink(2, true);
        Assert.True(lt.Value);
        // With the link on, a gain change on v1 is copied to v2.
        v1.Gain = -5;
        Assert.Equal(-5, v2.Gain);
        // A switch hands on no gain step, only On.
        v2.Inv = true;
        v2.On = true;
        // v1 keeps -5 while On is passed on.
        Assert.Equal(-5, v1.Gain);
        Assert.True(v1.On);
        v2.Gain = -8;
        Assert.Equal(-8, v1.Gain);

        // The click clears link slot 2, so v1's change to -10 leaves v2 at -8.
        T.Click(w, 12, 32);
        Assert.False(link.GetLink(2));
        v1.Gain = -10;
        Assert.Equal(-8, v2.Gain);
        T.Click(w, 12, 32);
        Assert.True(link.GetLink(2));
        // Only the step made with the link on is handed on, not the one made while it was off.
        v1.Gain = -11;
        // The step from -10 to -11 is -1, so v2 goes from -8 to -9.
        Assert.Equal(-9, v2.Gain);

        // With links disabled, the two gains are set to -10 and -20 without being copied.
        v1.DisableLinks();
        v1.Gain = -10;
        v2.Gain = -20;
        v1.EnableLinks();
        GuiFader group = new GuiFader(T.Img(19, 21), T.Img(19, 21), 100, 20, 150, -80, 12, false);
        group.EnableRelative(T.Img(19, 21), T.Img(19, 21));
        group.SetIsGroup();
        group.ConnectData(new List<DataType> { v1, v2 });
        group.InitFromConnectedData();
        // Dragging the relative group fader upward raises both volumes.
        T.Drag(group, 25, group.Y + 5, 25, group.Y - 5);
        Assert.True(v1.Gain > -10);
        // Both gains moved by the same amount and kept their 10 dB offset, so the link did not add
        // a second copy of the step on top of the group write.
        Assert.Equal(v1.Gain + 10, v2.Gain + 20, 6);
    }

    [Fact]
    public void PresetButtonSetsThePresetAndLightsWhenTheDeviceHasIt()
    {
        GuiWidget w = T.Widget(1, 1, true);
        CurrentPreset preset = new CurrentPreset(1, 0, false);
        GuiToggleButton b = toggle(w, "Preset", preset);
        // Each device gets one preset function. The first call for device 1 returns true, and a
        // second call for device 1 is refused.
        Assert.True(b.AddPresetFunction(1, 3));
        Assert.False(b.AddPresetFunction(1, 4));
        Assert.Equal(new List<int> { 1 }, b.GetPresetDeviceList());

        T.Click(w, 12, 32);
        // Clicking writes preset number 3 into the device's CurrentPreset.
        Assert.Equal(3, preset.Nr);
        Assert.True(b.Value);
        // Value tracks whether the device's current number equals the button's number.
        preset.Nr = 5;
        Assert.False(b.Value);
        preset.Nr = 3;
        Assert.True(b.Value);
        // A lit preset button stays on when clicked again.
        T.Click(w, 12, 32);
        Assert.True(b.Value);
        Assert.Equal(3, preset.Nr);
    }

    [Fact]
    public void GroupToggleMovesOnAGridAndRaisesDeleteAndConfigure()
    {
        GuiWidget parent = new GuiWidget(T.Img(200, 150), 1, 1);
        parent.Visible = true;
        GuiGroupToggleButton b = new GuiGroupToggleButton(T.Img(40, 20), T.Img(40, 20), false, T.Dict());
        b.X = 40;
        b.Y = 40;
        Volume v = new Volume(1, 1, true);
        b.ConnectData(v);
        parent.Add(b);

        // The Move menu entry puts the button into move mode, so the next press and drag
        // reposition it instead of toggling.
        T.MenuClick(b, "Move");
        T.Down(parent, 45, 45);
        T.Move(parent, 72, 45);
        // A 27-pixel drag moves the button from x 40 to 60 rather than 67.
        Assert.Equal(new Point(60, 40), new Point(b.X, b.Y));
        T.Move(parent, 500, 500);
        // Dragging to 500,500 stops the button at 150,120, inside the 200 by 150 parent.
        Assert.Equal(new Point(150, 120), new Point(b.X, b.Y));
        T.Up(parent, 500, 500);
        // Releasing after the move leaves the volume untouched.
        Assert.False(v.On);

        // A plain click at the new place toggles the volume on, which shows move mode ended on
        // release.
        T.Click(parent, 155, 125);
        Assert.True(v.On);

        int deletes = 0, configures = 0;
        b.Delete += delegate { deletes++; };
        b.Configure += delegate { configures++; };
        T.MenuClick(b, "Configure");
        T.MenuClick(b, "Delete");
        Assert.Equal(new[] { 1, 1 }, new[] { configures, deletes });
        // Delete disconnects the data as well as raising the event.
        Assert.Empty(b.ConnectedDataList);
    }

    private static Dictionary<int, StatusToggleState> images()
    {
        Dictionary<int, StatusToggleState> d = new Dictionary<int, StatusToggleState>();
        // The images are keyed by status id. The tests see only the second image of each pair, so
        // id 0 shows red, id 1 yellow and id 2 black.
        d[0] = new StatusToggleState(0, T.Img(20, 10, Color.Lime), T.Img(20, 10, Color.Red));
        d[1] = new StatusToggleState(1, T.Img(20, 10, Color.Blue), T.Img(20, 10, Color.Yellow));
        d[2] = new StatusToggleState(2, T.Img(20, 10, Color.White), T.Img(20, 10, Color.Black));
        return d;
    }

    private static GuiStatusToggle statusToggle(GuiWidget w, FunctionStatusType type, params DataType[] data)
    {
        GuiStatusToggle st = new GuiStatusToggle(images(), type);
        st.X = 10;
        st.Y = 30;
        st.ConnectData(new List<DataType>(data));
        w.Add(st);
        return st;
    }

    private static Color shown(GuiWidget w)
    {
        // Samples a pixel inside the toggle's 20 by 10 area at 10,30.
        return T.Render(w, 100, 80).GetPixel(20, 35);
    }

    [Fact]
    public void StatusToggleShowsTheHighestStatusId()
    {
        GuiWidget w = T.Widget(1, 1, true);
        DeviceStatusDataType device = new DeviceStatusDataType(1, 0, false);
        Controls controls = new Controls(1, 0, false);
        Standby standby = new Standby(1, 0, false);
        statusToggle(w, FunctionStatusType.Status, device, controls, standby);

        // The highest id across all items decides the image, so controls at 2 shows black.
        controls.StatusId = 2;
        Assert.Equal(Color.Black.ToArgb(), shown(w).ToArgb());
        device.StatusId = 1;
        Assert.Equal(Color.Black.ToArgb(), shown(w).ToArgb());
        // With controls back at 0, the device's 1 gives yellow, and with every item at 0 the
        // toggle shows red.
        controls.StatusId = 0;
        Assert.Equal(Color.Yellow.ToArgb(), shown(w).ToArgb());
        device.StatusId = 0;
        Assert.Equal(Color.Red.ToArgb(), shown(w).ToArgb());
        // Standby counts as status 1 and shows yellow.
        standby.IsStandby = true;
        Assert.Equal(Color.Yellow.ToArgb(), shown(w).ToArgb());

        GuiWidget w2 = T.Widget(1, 1, true);
        JalsatiaAmpStatus amp = new JalsatiaAmpStatus(1, 0, false);
        Controls controls2 = new Controls(1, 0, false);
        Standby standby2 = new Standby(1, 0, false);
        statusToggle(w2, FunctionStatusType.Status, device, amp, controls2, standby2);
        amp.StatusId = 2;
        Assert.Equal(Color.Black.ToArgb(), shown(w2).ToArgb());
        // Whichever item changes, the amp status and standby count as well.
        controls2.StatusId = 1;
        controls2.StatusId = 0;
        Assert.Equal(Color.Black.ToArgb(), shown(w2).ToArgb());
        // Standby's 1 is below the amp's 2, so black remains until the amp drops to 0.
        standby2.IsStandby = true;
        Assert.Equal(Color.Black.ToArgb(), shown(w2).ToArgb());
        amp.StatusId = 0;
        Assert.Equal(Color.Yellow.ToArgb(), shown(w2).ToArgb());
        standby2.IsStandby = false;
        Assert.Equal(Color.Red.ToArgb(), shown(w2).ToArgb());
        device.StatusId = 1;
        // The device item is shared with the first toggle, and its 1 now gives yellow here too.
        Assert.Equal(Color.Yellow.ToArgb(), shown(w2).ToArgb());
    }

    [Fact]
    public void FunctionToggleLightsWhenAnyItemIsOnAndSwitchesGeneratorsOff()
    {
        GuiWidget w = T.Widget(2, 1, false);
        Filter f1 = new Filter(1, 1, true), f2 = new Filter(1, 1, true);
        statusToggle(w, FunctionStatusType.Equalizer, f1, f2);
        // The equalizer toggle lights when any filter is on, so one of the two filters is enough.
        f2.On = true;
        Assert.Equal(Color.Yellow.ToArgb(), shown(w).ToArgb());
        f2.On = false;
        Assert.Equal(Color.Red.ToArgb(), shown(w).ToArgb());

        GuiWidget w2 = T.Widget(1, 1, true);
        Generator g = new Generator(1, 1, true);
        GeneratorSwitch gs = new GeneratorSwitch(1, 1, true);
        GuiStatusToggle gen = statusToggle(w2, FunctionStatusType.Generator, g, gs);
        List<bool> changes = new List<bool>();
        gen.ValueChanged += (s, e) => changes.Add(e.Value);
        g.Noise = true;
        gs.On = true;
        // The generator's noise and its switch both on show yellow.
        Assert.Equal(Color.Yellow.ToArgb(), shown(w2).ToArgb());

        // The first click reports true and leaves both on. The second clears every generator flag
        // and the switch, reports false, and shows red.
        T.Click(w2, 12, 32);
        Assert.True(g.Noise && gs.On);
        T.Click(w2, 12, 32);
        Assert.Equal(0, g.Flags);
        Assert.False(gs.On);
        Assert.Equal(new List<bool> { true, false }, changes);
        Assert.Equal(Color.Red.ToArgb(), shown(w2).ToArgb());

        // Without images the toggle keeps its blank pair and still switches generators off.
        GuiStatusToggle blank = new GuiStatusToggle(new Dictionary<int, StatusToggleState>(), FunctionStatusType.Generator);
        blank.ConnectData(g);
        w2.Add(blank);
        g.Noise = true;
        // Setting Value to false clears the generator's flags even though no images were given.
        blank.Value = false;
        Assert.Equal(0, g.Flags);
    }
}
