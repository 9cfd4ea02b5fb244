/*
 * Tracks which output channels are active and which are linked, so that selecting one channel can
 * bring its linked partners with it. The active array holds one flag per channel. The links matrix
 * holds, in row i, the channels that channel i is grouped with. Both are indexed from zero, while
 * every public channel number is one-based. The mutators change this state and raise Changed, and
 * GetLinkBuf and SetLinkBuf convert the matrix to and from one bitmask byte per channel.
 */
using System;

namespace Calderix.GUI
{
    public sealed class ChannelStatus
    {
        /// <summary>
        /// Starts with channel 1 displayed and active and with no links. Exactly two outputs with
        /// link set turn on classic two-channel mode for the object's lifetime and start both
        /// channels active. With zero or negative outputs the arrays stay null, and
        /// GetChannelStatus then reports every channel as active.
        /// </summary>
        public ChannelStatus(int outputs, bool link)
        {
            if (outputs > 0)
            {
                displayedChannel = 1;
                numChannels = outputs;
                active = new bool[numChannels];
                links = new bool[numChannels][];
                for (int i = 0; i < numChannels; ++i)
                    links[i] = new bool[numChannels];

                active[displayedChannel - 1] = true;
                if (link == true && outputs == 2)
                {
                    classic2ChannelLinkMode = true;
                    active[0] = true;
                    active[1] = true;
                }
            }
        }

        private int displayedChannel;
        private int numChannels;
        private bool classic2ChannelLinkMode;
        private bool[] active;
        private bool[][] links;

        public event EventHandler Changed;

        /// <summary>
        /// Out-of-range channels return without raising Changed. In classic mode, linkAdd chooses
        /// between adding the channel to the selection and replacing it. Otherwise link=true
        /// toggles grouping. An active channel is split off: each partner in its row is deactivated
        /// and unlinked. An inactive channel is activated, and every active channel's row becomes
        /// the whole active set. link=false selects the channel's stored group. Example: with 1 and
        /// 2 active, SetChannelStatus(3, x, true) sets rows 1 to 3 to {1,2,3}.
        /// </summary>
        public void SetChannelStatus(int channel, bool linkAdd, bool link)
        {
            if (channel < 1 || channel > active.Length)
            {
                return;
            }

            if (classic2ChannelLinkMode)
            {
                if (linkAdd == false)
                {
                    for (int i = 0; i < active.Length; ++i)
                        active[i] = false;
                }
                if (channel <= active.Length && channel > 0)
                {
                    active[channel - 1] = true;
                    if (Changed != null)
                        Changed(this, new EventArgs());
                }
                return;
            }

            if (link)
            {
                if (active[channel - 1])
                {
                    for (int iCh = 0; iCh < numChannels; ++iCh)
                    {
                        if (links[channel - 1][iCh] && iCh != (channel - 1))
                        {
                            for (int jCh = 0; jCh < numChannels; ++jCh)
                                links[iCh][jCh] = false;
                            active[iCh] = false;
                        }
                    }
                    active[channel - 1] = true;
                    for (int iCh = 0; iCh < numChannels; ++iCh)
                        links[channel - 1][iCh] = false;
                }
                else
                {
                    active[channel - 1] = true;
                    for (int iCh = 0; iCh < numChannels; ++iCh)
                    {
                        if (active[iCh])
                        {
                            for (int jCh = 0; jCh < numChannels; ++jCh)
                                links[iCh][jCh] = active[jCh];
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < numChannels; ++i)
                    active[i] = links[channel - 1][i];

                active[channel - 1] = true;
            }

            if (Changed != null)
                Changed(this, new EventArgs());


        }

        /// <summary>
        /// Acts only with exactly two channels: the displayed channel stays active and value
        /// decides the other. The getter is true only when both are active.
        /// </summary>
        public bool Link2Ch
        {
            set
            {
                if (active.Length == 2)
                {
                    if (displayedChannel == 1)
                    {
                        active[0] = true;
                        active[1] = value;
                    }
                    else
                    {
                        active[0] = value;
                        active[1] = true;
                    }

                    if (Changed != null)
                        Changed(this, new EventArgs());
                }
            }

            get
            {
                if (active.Length == 2)
                {
                    if (active[0] == true && active[1] == true)
                        return true;
                    else
                        return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Out-of-range channel numbers also count as active.
        /// </summary>
        public bool GetChannelStatus(int channel)
        {
            if (active == null)
                return true;

            if (channel <= active.Length && channel > 0)
                return active[channel - 1];

            return true;
        }

        public bool ChannelVisible(int channel)
        {
            if (displayedChannel == channel)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Stores the number without a range check.
        /// </summary>
        public void SetDisplayedChannel(int channel)
        {
            displayedChannel = channel;

            if (Changed != null)
                Changed(this, new EventArgs());
        }

        /// <summary>
        /// Packs each channel's link row into one byte, with bit j set when the channel is linked
        /// to channel j+1. Example: channel 1 linked to itself and channel 3 gives buf[0] = 1 + 4 =
        /// 5.
        /// </summary>
        public byte[] GetLinkBuf()
        {
            byte[] buf = new byte[numChannels];
            for (int iCh = 0; iCh < numChannels; ++iCh)
            {
                int dataBuf = 0;
                for (int jCh = 0; jCh < numChannels; ++jCh)
                {
                    if (links[iCh][jCh])
                        dataBuf += (int)Math.Pow(2, jCh);
                }
                buf[iCh] = (byte)dataBuf;
            }

            return buf;
        }

        /// <summary>
        /// Inverse of GetLinkBuf; buf needs one byte per channel. The final call rebuilds active
        /// from the displayed channel's loaded row (in classic mode, that channel alone) and raises
        /// Changed.
        /// </summary>
        public void SetLinkBuf(byte[] buf)
        {
            for (int iCh = 0; iCh < numChannels; ++iCh)
            {
                for (int jCh = 0; jCh < numChannels; ++jCh)
                {
                    int mask = (int)Math.Pow(2, jCh);
                    if ((buf[iCh] & mask) == mask)
                        links[iCh][jCh] = true;
                    else
                        links[iCh][jCh] = false;
                }
            }

            SetChannelStatus(displayedChannel, false, false);
        }
    }
}
