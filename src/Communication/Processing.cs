/*
 * Signal-processing parameter blocks of a device channel: filters, routing, gate and dynamics
 * settings, crossover, delay, sub level, generator and channel links. Most properties store a
 * field through DataType's Set and raise NewData only when the value differs. Three classes couple
 * or pack values: Filter.MasterOn writes two flags at once, Generator keeps its Noise and Sine
 * switches as bits of Flags, and Link keeps all its link states in one integer bitmask. In the
 * packed cases the bit setters compute the new whole value and write it through one Set call, so
 * an unchanged bit raises nothing.
 */
namespace Calderix.Communication.Types
{
    public enum XoverType { LinkwitzRiley, Butterworth }

    public sealed class Filter : DataType
    {
        private double gain, q;
        /// <summary>
        /// Freq is an int while Gain and Q are doubles, so a frequency holds whole numbers only.
        /// </summary>
        private int freq;
        private bool on, masterOn;

        public Filter(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public double Gain { get { return gain; } set { Set(ref gain, value); } }
        public int Freq { get { return freq; } set { Set(ref freq, value); } }
        public double Q { get { return q; } set { Set(ref q, value); } }
        public bool On { get { return on; } set { Set(ref on, value); } }

        /// <summary>
        /// The EQ master switch: switches the filter on or off with it.
        /// </summary>
        public bool MasterOn
        {
            get { return masterOn; }
            set
            {
                // The early return needs both flags to already equal value. With masterOn true but
                // on false, setting MasterOn to true still writes both and raises NewData.
                if (value == masterOn && value == on)
                    return;
                // Both fields are written in one step rather than through the On setter, so a
                // change to both raises NewData only once.
                masterOn = on = value;
                EmitNewData();
            }
        }

        /// <summary>
        /// Sets the gain and switches the filter on.
        /// </summary>
        public void SetGain(double gain)
        {
            // Two Set calls run in turn, so SetGain can raise up to two events. On a new Filter,
            // SetGain(6) changes gain from 0 to 6 and on from false to true, raising twice;
            // repeating it raises nothing.
            Gain = gain;
            On = true;
        }
    }

    public sealed class Routing : DataType
    {
        private double gain;
        private bool on, inv;

        public Routing(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public double Gain { get { return gain; } set { Set(ref gain, value); } }
        public bool On { get { return on; } set { Set(ref on, value); } }
        public bool Inv { get { return inv; } set { Set(ref inv, value); } }
    }

    public sealed class Gate : DataType
    {
        private bool on;
        private double threshold;

        public Gate(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool On { get { return on; } set { Set(ref on, value); } }
        public double Threshold { get { return threshold; } set { Set(ref threshold, value); } }
    }

    public sealed class GateTime : DataType
    {
        private int release;

        public GateTime(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public int Release { get { return release; } set { Set(ref release, value); } }
    }

    public sealed class Dynamic : DataType
    {
        private bool on;
        private double limit, compress, ratio;

        public Dynamic(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool On { get { return on; } set { Set(ref on, value); } }
        public double Limit { get { return limit; } set { Set(ref limit, value); } }
        public double Compress { get { return compress; } set { Set(ref compress, value); } }
        public double Ratio { get { return ratio; } set { Set(ref ratio, value); } }
    }

    public sealed class DynamicTime : DataType
    {
        private double attack, release;

        public DynamicTime(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public double Attack { get { return attack; } set { Set(ref attack, value); } }
        public double Release { get { return release; } set { Set(ref release, value); } }
    }

    public sealed class DynamicGain : DataType
    {
        private double gain;

        public DynamicGain(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public double Gain { get { return gain; } set { Set(ref gain, value); } }
    }

    public sealed class Xover : DataType
    {
        private bool on;
        private int frequency;
        private XoverType type;

        public Xover(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool On { get { return on; } set { Set(ref on, value); } }
        public int Frequency { get { return frequency; } set { Set(ref frequency, value); } }
        /// <summary>
        /// The type starts as LinkwitzRiley, the first enum member and so the default of a new
        /// field.
        /// </summary>
        public XoverType Type { get { return type; } set { Set(ref type, value); } }
    }

    public sealed class SystemDelay : DataType
    {
        private bool on;
        private double delay;
        private double maxDelay;

        public SystemDelay(int deviceAddr, int channel, bool editOnlyIfChannelActive, double maxDelay)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
            // MaxDelay has no setter; only the constructor sets it.
            this.maxDelay = maxDelay;
        }

        public bool On { get { return on; } set { Set(ref on, value); } }
        public double Delay { get { return delay; } set { Set(ref delay, value); } }
        public double MaxDelay { get { return maxDelay; } }
    }

    public sealed class XperienceSubLevel : DataType
    {
        private double subLevel;

        public XperienceSubLevel(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public double SubLevel { get { return subLevel; } set { Set(ref subLevel, value); } }
    }

    /// <summary>
    /// Signal generator; Noise and Sine are bits 0 and 1 of Flags, so any set bit means on.
    /// </summary>
    public sealed class Generator : DataType
    {
        private const int noiseBit = 1;
        private const int sineBit = 2;
        private int flags, freq;
        private double gain;

        public Generator(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public int Flags { get { return flags; } set { Set(ref flags, value); } }
        /// <summary>
        /// The setter builds the new Flags value and writes it through Flags, so only a real bit
        /// change raises NewData. With flags 2, setting Noise to true gives 3.
        /// </summary>
        public bool Noise { get { return (flags & noiseBit) != 0; } set { Flags = value ? flags | noiseBit : flags & ~noiseBit; } }
        /// <summary>
        /// Clearing uses the inverted mask: with flags 3, setting Sine to false gives 3 &amp; ~2 =
        /// 1, which leaves the noise bit set.
        /// </summary>
        public bool Sine { get { return (flags & sineBit) != 0; } set { Flags = value ? flags | sineBit : flags & ~sineBit; } }
        public double Gain { get { return gain; } set { Set(ref gain, value); } }
        public int Freq { get { return freq; } set { Set(ref freq, value); } }
    }

    public sealed class GeneratorSwitch : DataType
    {
        private bool on;

        public GeneratorSwitch(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool On { get { return on; } set { Set(ref on, value); } }
    }

    /// <summary>
    /// Channel link flags of a device, one bit per link id.
    /// </summary>
    public sealed class Link : DataType
    {
        /// <summary>
        /// Link id n is stored in the bit 1 &lt;&lt; n, so a links value of 5 means ids 0 and 2 are
        /// linked.
        /// </summary>
        private int links;

        public Link(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool GetLink(int linkId)
        {
            // C# masks an int shift count to its low five bits, so linkId 32 reads the same bit as
            // linkId 0.
            return (links & (1 << linkId)) != 0;
        }

        public void SetLink(int linkId, bool value)
        {
            // The new mask is built from the current one and passed to Set. With links 5,
            // SetLink(0, false) gives 4 and raises NewData, while SetLink(2, true) leaves 5 and
            // raises nothing.
            Set(ref links, value ? links | (1 << linkId) : links & ~(1 << linkId));
        }
    }
}
