/*
 * Holds a channel's gain and switches, plus the arguments of its link event. The Gain setter
 * records how far the gain moved before raising NewData, and each switch setter clears that delta
 * on a real change. WillEdit and LinkControl are raised only when a caller invokes EmitWillEdit,
 * DisableLinks or EnableLinks; Volume itself never raises them.
 */
using System;

namespace Calderix.Communication.Types
{
    public delegate void LinkEventHandler(object sender, LinkEventArgs e);

    public sealed class LinkEventArgs : EventArgs
    {
        private bool enabled;

        public LinkEventArgs(bool enabled)
        {
            this.enabled = enabled;
        }

        public bool Enabled { get { return enabled; } }
    }

    /// <summary>
    /// Channel gain and switches. GainDelta is the gain change that the NewData being raised
    /// reports: a switch change reports none, and a link calls ResetDelta once it hands it on. DisableLinks and EnableLinks tell link buttons to leave a
    /// group write alone.
    /// </summary>
    public sealed class Volume : DataType
    {
        private double gain;
        private double gainDelta;
        private bool on, inv, phantom, plus12dB, plus24dBMic;

        public event EventHandler WillEdit;
        public event LinkEventHandler LinkControl;

        public Volume(int deviceAddr, int channel, bool editOnlyIfChannelActive)
            : base(deviceAddr, channel, editOnlyIfChannelActive)
        {
        }

        public double Gain
        {
            get { return gain; }
            set
            {
                // This is an exact double comparison, so writing the same gain raises nothing and
                // keeps the previous delta.
                if (value == gain)
                    return;
                // The delta is taken before gain is overwritten: a move from -10 to -6 gives +4.
                gainDelta = value - gain;
                gain = value;
                EmitNewData();
            }
        }

        public double GainDelta { get { return gainDelta; } }

        public void ResetDelta()
        {
            gainDelta = 0;
        }

        public bool On { get { return on; } set { setSwitch(ref on, value); } }
        public bool Inv { get { return inv; } set { setSwitch(ref inv, value); } }
        public bool Phantom { get { return phantom; } set { setSwitch(ref phantom, value); } }
        public bool Plus12dB { get { return plus12dB; } set { setSwitch(ref plus12dB, value); } }
        public bool Plus24dBMic { get { return plus24dBMic; } set { setSwitch(ref plus24dBMic, value); } }

        private void setSwitch(ref bool field, bool value)
        {
            // Only a real switch change clears the delta, so listeners to that event read 0. An
            // unchanged switch leaves the delta as it was and raises nothing.
            if (value != field)
                gainDelta = 0;
            Set(ref field, value);
        }

        public void EmitWillEdit()
        {
            if (WillEdit != null)
                WillEdit(this, new EventArgs());
        }

        public void DisableLinks()
        {
            // false tells listeners to disable, and EnableLinks below sends true.
            emitLinkControl(false);
        }

        public void EnableLinks()
        {
            emitLinkControl(true);
        }

        private void emitLinkControl(bool enabled)
        {
            if (LinkControl != null)
                LinkControl(this, new LinkEventArgs(enabled));
        }
    }
}
