using System;
using System.Collections.Generic;

namespace Calderix.Communication.Types
{
    /// <summary>
    /// One value block of a device channel. A setter stores the value and raises NewData only when
    /// the value changes, an array setter on every set, as an array handed in again may hold new
    /// values; Remove raises Removed when the item goes away.
    /// </summary>
    public abstract class DataType
    {
        private int deviceAddr;
        private int channel;
        private bool editOnlyIfChannelActive;

        public event EventHandler NewData;
        public event EventHandler Removed;

        protected DataType(int deviceAddr, int channel, bool editOnlyIfChannelActive)
        {
            this.deviceAddr = deviceAddr;
            this.channel = channel;
            this.editOnlyIfChannelActive = editOnlyIfChannelActive;
        }

        public int DeviceAddr { get { return deviceAddr; } }

        public int Channel { get { return channel; } }

        public bool EditOnlyIfChannelActive { get { return editOnlyIfChannelActive; } }

        protected void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            EmitNewData();
        }

        protected void EmitNewData()
        {
            if (NewData != null)
                NewData(this, new EventArgs());
        }

        public void Remove()
        {
            if (Removed != null)
                Removed(this, new EventArgs());
        }
    }
}
