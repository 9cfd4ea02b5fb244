/*
 * Descriptive and monitoring data blocks of a device: channel and device names, preset names,
 * operating time, amplifier temperatures and load impedances, and speaker positions. Each class
 * forwards its constructor arguments to DataType and routes its property sets through the base
 * Set, so NewData is raised once per property that actually changes and not at all on an equal
 * value. String fields start as an empty string, so a fresh object reads empty rather than null.
 * SpeakerPosition is the one class here that also offers a combined setter, which raises a single
 * event for a three-coordinate update.
 */
namespace Calderix.Communication.Types
{
    public enum ChannelType { Input, Output }

    public sealed class ChannelName : DataType
    {
        private string name = "";
        /// <summary>
        /// The channel type is fixed by the constructor and has no setter, so it never raises
        /// NewData.
        /// </summary>
        private ChannelType channelType;

        public ChannelName(int deviceAddr, int channel, bool editOnlyIfChannelActive, ChannelType channelType)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
            this.channelType = channelType;
        }

        /// <summary>
        /// Setting Name to the value it already holds raises nothing. A change from the empty
        /// default to any other text raises NewData once.
        /// </summary>
        public string Name { get { return name; } set { Set(ref name, value); } }
        public ChannelType ChannelType { get { return channelType; } }
    }

    public sealed class DeviceAlias : DataType
    {
        private string name = "";

        public DeviceAlias(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public string Name { get { return name; } set { Set(ref name, value); } }
    }

    public sealed class SpeakerPresetName : DataType
    {
        private string name = "";

        public SpeakerPresetName(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public string Name { get { return name; } set { Set(ref name, value); } }
    }

    public sealed class CurrentAmplifierPreset : DataType
    {
        private string name = "";

        public CurrentAmplifierPreset(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public string Name { get { return name; } set { Set(ref name, value); } }
    }

    public sealed class CurrentPresetName : DataType
    {
        private int nr;
        private string name = "";

        public CurrentPresetName(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        /// <summary>
        /// Nr and Name are separate properties, so updating both raises NewData up to twice, once
        /// for each value that differs.
        /// </summary>
        public int Nr { get { return nr; } set { Set(ref nr, value); } }
        public string Name { get { return name; } set { Set(ref name, value); } }
    }

    public sealed class CurrentSpeakerPresetName : DataType
    {
        private string nameDisplay = "";
        private bool featureSubArray;

        public CurrentSpeakerPresetName(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public string NameDisplay { get { return nameDisplay; } set { Set(ref nameDisplay, value); } }
        public bool FeatureSubArray { get { return featureSubArray; } set { Set(ref featureSubArray, value); } }

        /// <summary>
        /// Anything that formats this object as a string shows the display name, which is empty
        /// until NameDisplay is set.
        /// </summary>
        public override string ToString()
        {
            return nameDisplay;
        }
    }

    /// <summary>
    /// Operating time of a device in minutes.
    /// </summary>
    public sealed class OperatingTime : DataType
    {
        private int minutes;

        public OperatingTime(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public int Minutes { get { return minutes; } set { Set(ref minutes, value); } }

        /// <summary>
        /// Example: 1505 minutes give "25 h 05 min".
        /// </summary>
        public string GetOperatingTimeString()
        {
            // Integer division gives the whole hours and the remainder gives the minutes, padded
            // to two digits. Hours are not capped, so 6000 minutes give 100 h 00 min.
            return string.Format("{0} h {1:00} min", minutes / 60, minutes % 60);
        }
    }

    public sealed class JalsatiaAmpTemperature : DataType
    {
        private int tempCh1, tempCh2;

        public JalsatiaAmpTemperature(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        /// <summary>
        /// Each channel temperature is its own property, so a reading for both channels can raise
        /// two events.
        /// </summary>
        public int TempCh1 { get { return tempCh1; } set { Set(ref tempCh1, value); } }
        public int TempCh2 { get { return tempCh2; } set { Set(ref tempCh2, value); } }
    }

    /// <summary>
    /// Measured load impedance per amplifier channel in ohms; Valid tells whether a value was
    /// measured.
    /// </summary>
    public sealed class BitterAmpLoadImpedance : DataType
    {
        private bool validCh1, validCh2;
        private int impCh1, impCh2;

        public BitterAmpLoadImpedance(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        /// <summary>
        /// The valid flags are stored apart from the values: setting ImpCh1 leaves ValidCh1 as it
        /// was.
        /// </summary>
        public bool ValidCh1 { get { return validCh1; } set { Set(ref validCh1, value); } }
        public bool ValidCh2 { get { return validCh2; } set { Set(ref validCh2, value); } }
        public int ImpCh1 { get { return impCh1; } set { Set(ref impCh1, value); } }
        public int ImpCh2 { get { return impCh2; } set { Set(ref impCh2, value); } }
    }

    public sealed class SpeakerPosition : DataType
    {
        private int x, y, z;

        public SpeakerPosition(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public int X { get { return x; } set { Set(ref x, value); } }
        public int Y { get { return y; } set { Set(ref y, value); } }
        /// <summary>
        /// Z has no setter, so SetValues is the only way to change it.
        /// </summary>
        public int Z { get { return z; } }

        /// <summary>
        /// Sets all three coordinates and raises NewData once when any of them changed.
        /// </summary>
        public void SetValues(int x, int y, int z)
        {
            // The early return needs all three coordinates to match. A change in any one of them,
            // for example only z, still writes all three and raises the event.
            if (x == this.x && y == this.y && z == this.z)
                return;
            this.x = x;
            this.y = y;
            this.z = z;
            EmitNewData();
        }
    }
}
