/*
 * Checks the data model types without drawing. Change events fire only on a real change, and
 * removed data drops out of an edit field's active data. Volume tracks a gain delta and raises
 * link events. Generator flag bits are tested, along with the shipped language and skin files and
 * mouse-wheel handling.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calderix.Communication.Types;
using Calderix.GUI;
using Xunit;

public class DataModelTests
{
    [Fact]
    public void NewDataOnlyOnAChange()
    {
        Filter f = new Filter(1, 2, true);
        int events = 0;
        f.NewData += delegate { events++; };
        f.Gain = 1;
        f.Gain = 1;
        f.SetGain(1);
        // Three writes give two events: the repeated Gain = 1 changes nothing, while SetGain also
        // switches the filter on, as the next assert shows.
        Assert.Equal(2, events);
        Assert.True(f.On);

        SpeakerPosition position = new SpeakerPosition(1, 2, false);
        position.NewData += delegate { events++; };
        position.SetValues(1, 2, 3);
        position.SetValues(1, 2, 3);
        // The running count rises from 2 to 3 because only the first SetValues changes the
        // position.
        Assert.Equal(3, events);
        Assert.Equal(new[] { 1, 2, 3 }, new[] { position.X, position.Y, position.Z });
    }

    [Fact]
    public void RemovedItemsLeaveTheElements()
    {
        GuiWidget w = T.Widget(1, 1, true);
        Volume v = new Volume(1, 1, true), gone = new Volume(1, 1, true);
        GuiEdit edit = new GuiEdit(-80, 12);
        edit.ConnectData(new List<DataType> { v, gone });
        w.Add(edit);
        gone.Remove();
        // Remove is called after connecting, and the field no longer counts that volume among its
        // active data.
        Assert.Equal(new List<DataType> { v }, edit.GetActiveData(false));
    }

    [Fact]
    public void VolumeDeltaWillEditAndLinkControl()
    {
        Volume v = new Volume(1, 1, true);
        v.Gain = 3;
        Assert.Equal(3, v.GainDelta);
        v.ResetDelta();
        Assert.Equal(0, v.GainDelta);
        v.Gain = 1;
        v.Gain = 1;
        // GainDelta sums changes since the last ResetDelta: 3 after the first write, 0 after the
        // reset, then 1 - 3 = -2, with the repeated write adding nothing.
        Assert.Equal(-2, v.GainDelta);

        List<bool> links = new List<bool>();
        v.LinkControl += (s, e) => links.Add(e.Enabled);
        v.DisableLinks();
        v.EnableLinks();
        // Each call raises LinkControl once, carrying Enabled false and then true.
        Assert.Equal(new List<bool> { false, true }, links);

        int willEdit = 0;
        v.WillEdit += delegate { willEdit++; };
        GuiFader fader = new GuiFader(T.Img(19, 21), T.Img(19, 21), 100, 20, 150, -80, 12, false);
        fader.SetIsGroup();
        fader.ConnectData(v);
        T.Down(fader, 25, fader.Y + 5);
        // A press on a group fader raises WillEdit on its connected volume before any value is
        // written.
        Assert.Equal(1, willEdit);
    }

    [Fact]
    public void GeneratorNoiseAndSineAreBitsOfFlags()
    {
        Generator g = new Generator(1, 1, true);
        g.Noise = true;
        // Noise is bit value 1 and Sine bit value 2: 1, then 1 | 2 = 3, then 3 with Noise cleared
        // = 2; writing Flags sets both flags at once.
        Assert.Equal(1, g.Flags);
        g.Sine = true;
        Assert.Equal(3, g.Flags);
        g.Noise = false;
        Assert.Equal(2, g.Flags);
        Assert.True(g.Sine);
        g.Flags = 0;
        Assert.False(g.Noise || g.Sine);
    }

    [Fact]
    public void DictAndSkinReadTheShippedFiles()
    {
        Dict dict = T.Dict();
        Assert.Equal("Rename output channel {0}", dict.Get(163));
        Assert.Equal("Delete", dict.Get(245));
        // Get indexes the dictionary directly, so an id missing from the file throws instead of
        // returning a default.
        Assert.Throws<KeyNotFoundException>(() => dict.Get(1));

        Image line = T.Skin().Image("line.png");
        // These asserts read images from the skin folder, so they depend on the sizes of the
        // shipped files.
        Assert.Equal(new Size(9, 11), line.Size);
        Image widget = T.Skin().Image("widget0.png");
        Assert.True(widget.Width >= 40 && widget.Height >= 200 + 15);
    }

    [Fact]
    public void WheelIsHandledWhenTheArgumentsCarryTheFlag()
    {
        TestPanel p = new TestPanel();
        HandledMouseEventArgs e = new HandledMouseEventArgs(MouseButtons.None, 0, 0, 0, 120);
        p.Wheel(e);
        Assert.True(e.Handled);
        // These arguments carry no Handled flag, and the call must still succeed.
        p.Wheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
    }
}
