// Example start of Calderix.GUI: one window with a device widget, a volume group and a speaker
// tile. The device is not rebuilt here: the data objects made below stand in for it, and what the
// elements write into them is only shown again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calderix.Communication.Types;
using Calderix.GUI;

namespace Calderix.GUI.Example
{
    /// <summary>
    /// Main builds every element and data object before Application.Run, so all connections are in
    /// place when the message loop starts.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // Skin images and the language file are looked up under the directory of the running
            // program, not the current working directory.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            GfxLoader skin = new GfxLoader(Path.Combine(dir, "skin"));
            Dict dict = new Dict(Path.Combine(dir, "lang", "en.txt"));

            Form form = new Form();
            form.Text = "Calderix.GUI example";
            form.SetBounds(0, 0, 800, 420);
            GuiPanel panel = new GuiPanel(true);
            panel.ZoomEnabled = true;
            panel.MouseSelectionEnabled = true;
            form.Controls.Add(panel);

            // === The stand-in device: address 1, two outputs ===
            DeviceAlias alias = new DeviceAlias(1, 0, false);
            ChannelName name1 = new ChannelName(1, 1, false, ChannelType.Output);
            ChannelName name2 = new ChannelName(1, 2, false, ChannelType.Output);
            Volume volume1 = new Volume(1, 1, true);
            Volume volume2 = new Volume(1, 2, true);
            // One list object goes to the fader, the edit field, the mute button, the text and the
            // volume group, so all of them are joined to the same two Volume objects.
            List<DataType> volumes = new List<DataType> { volume1, volume2 };

            // === Device widget ===
            GuiWidget widget = new GuiWidget(skin.Image("widget1.png"), 2, 1);
            widget.SetDict(dict);
            widget.ConnectDeviceInfo(alias);
            widget.AddCopyPasteReset();
            widget.AddOutputChannelNameList(new List<ChannelName> { name1, name2 });
            widget.AddCloseButton(skin.Image("close.png"), skin.Image("close_pressed.png"));
            widget.SetMainWidget();
            widget.X = 20;
            widget.Y = 20;

            for (int channel = 1; channel <= 2; channel++)
            {
                ChannelSwitch channelSwitch = new ChannelSwitch(skin.Image("channel_off.png"), skin.Image("channel_on.png"), skin.Image("channel_highlight.png"), channel, true);
                // The switches sit 75 apart: channel 1 at X 10, channel 2 at X 85.
                channelSwitch.X = 10 + (channel - 1) * 75;
                channelSwitch.Y = 25;
                // Each switch is joined to the ChannelName of its own channel, name1 for channel 1
                // and name2 for channel 2.
                channelSwitch.ConnectData(channel == 1 ? name1 : name2);
                widget.Add(channelSwitch);
            }

            // The -80 and 12 passed here are the same two numbers given to the GuiEdit below.
            GuiFader fader = new GuiFader(skin.Image("fader.png"), skin.Image("fader_highlight.png"), 130, 20, 190, -80, 12, true);
            fader.DrawFaderLine(skin.Image("line.png"));
            fader.DrawScale = true;
            GuiEdit edit = new GuiEdit(-80, 12);
            edit.bg = skin.Image("editField.png");
            edit.SetType("Gain");
            edit.X = 12;
            edit.Y = 235;
            // The fader and the edit field are joined in both directions, and each is told of the
            // other.
            fader.ConnectEditField(edit);
            edit.ConnectFader(fader);
            fader.ConnectData(volumes);
            edit.ConnectData(volumes);
            widget.Add(fader);
            widget.Add(edit);

            GuiToggleButton mute = new GuiToggleButton(skin.Image("channel_off.png"), skin.Image("channel_on.png"));
            mute.SetType("Mute");
            mute.Text = "On";
            mute.X = 110;
            mute.Y = 210;
            mute.ConnectData(volumes);
            widget.Add(mute);

            GuiText text = new GuiText("");
            text.X = 110;
            text.Y = 236;
            text.ConnectData(volumes);
            widget.Add(text);

            GuiGraph graph = new GuiGraph(2);
            graph.X = 110;
            graph.Y = 50;
            graph.Width = 220;
            graph.Height = 150;
            // Freq and Q are set first, then SetGain stores the gain and also switches the filter
            // on, so both filters end up on, one at +6 and one at -4.
            Filter filter1 = new Filter(1, 1, true);
            filter1.Freq = 1000;
            filter1.Q = 1.4;
            filter1.SetGain(6);
            Filter filter2 = new Filter(1, 2, true);
            filter2.Freq = 200;
            filter2.Q = 0.7;
            filter2.SetGain(-4);
            // The crossover is switched on here because its On flag starts false.
            Xover xover = new Xover(1, 1, true);
            xover.Frequency = 100;
            xover.On = true;
            graph.ConnectData(filter1);
            graph.ConnectData(filter2);
            graph.ConnectData(xover);
            widget.Add(graph);

            widget.Visible = true;
            panel.Add(widget);
            // The names are set only after the elements are connected and added. Each one changes
            // from the empty default, so Set raises NewData for it.
            alias.Name = "Amplifier";
            name1.Name = "Left";
            name2.Name = "Right";
            fader.InitFromConnectedData();
            edit.InitFromConnectedData();
            mute.InitFromConnectedData();

            // === Volume group over the same two volumes ===
            GuiVolumeGroupWidget group = new GuiVolumeGroupWidget(skin, true, true, dict);
            group.Text = "Group";
            group.X = 380;
            group.Y = 20;
            group.ConnectData(volumes);
            group.Visible = true;
            panel.Add(group);

            // === Speaker tile for channel 1 ===
            CurrentSpeakerPresetName speaker = new CurrentSpeakerPresetName(1, 1, false);
            speaker.NameDisplay = "Top left";
            GuiSpeakerWidget speakerWidget = new GuiSpeakerWidget(skin.Image("speaker.png"), skin.Image("speaker_selected.png"), speaker, 0, 0, 0, "", dict);
            speakerWidget.X = 520;
            speakerWidget.Y = 20;
            speakerWidget.ConnectPosition(new SpeakerPosition(1, 1, false));
            panel.Add(speakerWidget);

            // The stand-in device reports its gains; every element joined to them follows.
            volume1.Gain = -10;
            volume2.Gain = -10;

            // Data changes only flag the elements; the panel repaints on its next check.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate { panel.CheckUpdate(); };
            timer.Start();

            // Application.Run blocks until the form is closed, and the timer keeps ticking while
            // the message loop runs.
            Application.Run(form);
        }
    }
}
