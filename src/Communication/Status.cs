/*
 * Status and switch data blocks of a device: network and control board status, amplifier status
 * and standby, display and lock switches, relay settings and signal levels. Scalar properties go
 * through DataType's Set and raise NewData only on a change. The two arrays of Controls and the
 * level array of Signals work differently: their setter stores the reference handed in and raises
 * NewData every time. DeviceStatusDataType, Controls and JalsatiaAmpStatus return their stored
 * StatusId from GetStatusId, while Standby derives its id from one flag.
 */
namespace Calderix.Communication.Types
{
    /// <summary>
    /// Network status of a device as it reports it: 0 online, 1 wait / standby, 2 offline.
    /// </summary>
    public sealed class DeviceStatusDataType : DataType
    {
        private int statusId;

        public DeviceStatusDataType(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        /// <summary>
        /// Set stores any int, so values outside 0 to 2 are held as given.
        /// </summary>
        public int StatusId { get { return statusId; } set { Set(ref statusId, value); } }

        /// <summary>
        /// GetStatusId returns the same value as the StatusId property.
        /// </summary>
        public int GetStatusId()
        {
            return statusId;
        }
    }

    /// <summary>
    /// Control board readings: status id, amplifier and input contact states, temperature and
    /// voltage.
    /// </summary>
    public sealed class Controls : DataType
    {
        private int statusId;
        /// <summary>
        /// Both arrays start with eight entries, all false. The getter hands out the stored array
        /// itself, so writing into an entry changes the block without raising NewData; only setting
        /// the property raises it.
        /// </summary>
        private bool[] ampStatArray = new bool[8];
        private bool[] inputStatArray = new bool[8];
        private double temperature;
        /// <summary>
        /// TemperatureValid is a property of its own, and setting Temperature does not change it.
        /// </summary>
        private bool temperatureValid;
        private int voltage;

        public Controls(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public int StatusId { get { return statusId; } set { Set(ref statusId, value); } }
        /// <summary>
        /// The array is stored as given, at whatever length, and replaces the eight-entry default;
        /// no copy is made here.
        /// </summary>
        public bool[] AmpStatArray { get { return ampStatArray; } set { ampStatArray = value; EmitNewData(); } }
        public bool[] InputStatArray { get { return inputStatArray; } set { inputStatArray = value; EmitNewData(); } }
        public double Temperature { get { return temperature; } set { Set(ref temperature, value); } }
        public bool TemperatureValid { get { return temperatureValid; } set { Set(ref temperatureValid, value); } }
        public int Voltage { get { return voltage; } set { Set(ref voltage, value); } }

        public int GetStatusId()
        {
            return statusId;
        }
    }

    public sealed class JalsatiaAmpStatus : DataType
    {
        private int statusId;

        public JalsatiaAmpStatus(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public int StatusId { get { return statusId; } set { Set(ref statusId, value); } }

        public int GetStatusId()
        {
            return statusId;
        }
    }

    public sealed class Standby : DataType
    {
        private bool isStandby;

        public Standby(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        /// <summary>
        /// IsStandby is the only stored field, and GetStatusId reads it rather than a status
        /// number.
        /// </summary>
        public bool IsStandby { get { return isStandby; } set { Set(ref isStandby, value); } }

        public int GetStatusId()
        {
            // A standby device reports 1 and any other reports 0, the ids the DeviceStatusDataType
            // summary gives for wait / standby and online.
            return isStandby ? 1 : 0;
        }
    }

    public sealed class BittnerAmpStatus : DataType
    {
        private bool protectCh1, protectCh2, ampAcStatus;

        public BittnerAmpStatus(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        /// <summary>
        /// Each protect flag and the AC status raise their own event, so one reading can raise up
        /// to three.
        /// </summary>
        public bool ProtectCh1 { get { return protectCh1; } set { Set(ref protectCh1, value); } }
        public bool ProtectCh2 { get { return protectCh2; } set { Set(ref protectCh2, value); } }
        public bool AmpAcStatus { get { return ampAcStatus; } set { Set(ref ampAcStatus, value); } }
    }

    public sealed class BittnerStandby : DataType
    {
        private bool standby;

        public BittnerStandby(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool Standby { get { return standby; } set { Set(ref standby, value); } }
    }

    public sealed class DisplayLight : DataType
    {
        private bool on, sign;

        public DisplayLight(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool On { get { return on; } set { Set(ref on, value); } }
        /// <summary>
        /// On and Sign are independent switches, and each raises its own event.
        /// </summary>
        public bool Sign { get { return sign; } set { Set(ref sign, value); } }
    }

    public sealed class Locks : DataType
    {
        private bool displayLock;

        public Locks(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool DisplayLock { get { return displayLock; } set { Set(ref displayLock, value); } }
    }

    public sealed class SlaveSub : DataType
    {
        private bool on;

        public SlaveSub(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool On { get { return on; } set { Set(ref on, value); } }
    }

    public sealed class Mono : DataType
    {
        private bool on;

        public Mono(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool On { get { return on; } set { Set(ref on, value); } }
    }

    public sealed class CardioidSwitch : DataType
    {
        private bool on;

        public CardioidSwitch(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool On { get { return on; } set { Set(ref on, value); } }
    }

    public sealed class ErrorConfig : DataType
    {
        private bool on;

        public ErrorConfig(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public bool On { get { return on; } set { Set(ref on, value); } }
    }

    public sealed class CurrentPreset : DataType
    {
        private int nr;

        public CurrentPreset(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public int Nr { get { return nr; } set { Set(ref nr, value); } }
    }

    public sealed class Relais : DataType
    {
        private int time, function;

        public Relais(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        /// <summary>
        /// Time and Function change separately, so writing both raises up to two events.
        /// </summary>
        public int Time { get { return time; } set { Set(ref time, value); } }
        public int Function { get { return function; } set { Set(ref function, value); } }
    }

    /// <summary>
    /// Signal levels in dB, one entry per meter.
    /// </summary>
    public sealed class Signals : DataType
    {
        /// <summary>
        /// The array starts empty rather than null, so a reader before the first set sees zero
        /// meters.
        /// </summary>
        private int[] signalArray = new int[0];

        public Signals(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        /// <summary>
        /// A new level array of any length replaces the old one by reference, and its length gives
        /// the count of meters from then on.
        /// </summary>
        public int[] SignalArray { get { return signalArray; } set { signalArray = value; EmitNewData(); } }
    }
}
