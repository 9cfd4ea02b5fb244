/*
 * Builds a speaker widget with blank images for the given device address and channel, placed at
 * horizontal position x.
 */
using Calderix.Communication.Types;
using Calderix.GUI;

static class Speakers
{
    public static GuiSpeakerWidget Make(int addr, int channel, int x)
    {
        CurrentSpeakerPresetName preset = new CurrentSpeakerPresetName(addr, channel, false);
        GuiSpeakerWidget s = new GuiSpeakerWidget(T.Img(120, 45), T.Img(120, 45), preset, 0, 0, 0, "", T.Dict());
        s.X = x;
        return s;
    }
}
