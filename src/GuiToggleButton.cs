/*
 * A two-image toggle control that mirrors, and can drive, on/off flags of connected device data
 * objects (Volume, Filter, Routing and others). SetType chooses which flag of each data object is
 * read or written. Data-side NewData events and channel-status changes run through changed(),
 * which ANDs the flags of all connected data into Value. A left click flips Value and then either
 * writes it back into every connected object via ChangeConnectedData or, for link buttons, into
 * Link objects and the channel status. The locked, soft_locked and ExternalLock flags stop data
 * events from overwriting the displayed value while a click or a write-back is in progress.
 */
using System;
using System.Collections.Generic;
using Calderix.Communication.Types;
using System.Drawing.Imaging;
using System.Drawing;

namespace Calderix.GUI
{
    public class GuiToggleButton : GuiElementBase
    {
        public event ToggleButtonEventHandler ValueChanged;

        /// <summary>
        /// Images for the two states; the control's size is taken from the off image in the
        /// constructor.
        /// </summary>
        private Image off;
        private Image on;
        private bool value;
        private string text = "";
        /// <summary>
        /// Selects which property of each connected data object the button reads and writes, in
        /// changeFromData and ChangeConnectedData.
        /// </summary>
        protected GuiToggleType type = GuiToggleType.Default;
        private bool isLinkButton = false;
        /// <summary>
        /// Maps a device address to the preset number this button loads on that device; created
        /// lazily by AddPresetFunction.
        /// </summary>
        protected Dictionary<int, int> presetList = null;
        /// <summary>
        /// Index passed to Link.GetLink and Link.SetLink when the button works as a link button.
        /// </summary>
        private int linkId;
        /// <summary>
        /// Set on left mouse down and cleared on mouse up, so data events arriving while the button
        /// is held do not overwrite the clicked value.
        /// </summary>
        private bool locked = false;
        /// <summary>
        /// Set only for the duration of ChangeConnectedData and linkChange, so any change events
        /// raised by their own writes are ignored in changed().
        /// </summary>
        private bool soft_locked = false;
        public bool ExternalLock = false;
        public int Exclusive;

        /// <summary>
        /// Gets list of device-addresses of the presetlist
        /// </summary>
        public List<int> GetPresetDeviceList()
        {
            // Returns a new list, so callers can modify it without touching presetList; it is
            // empty when no preset was ever added.
            List<int> tmp = new List<int>();
            if (presetList != null)
            {
                tmp.AddRange(presetList.Keys);
            }
            return tmp;
        }

        /// <summary>
        /// Must be called before ConnectData, because ConnectData subscribes to a Volume's
        /// LinkControl event only when this flag is already set.
        /// </summary>
        public void SetIsLinkButton()
        {
            isLinkButton = true;
        }

        /// <summary>
        /// Sets the type of the toggle button
        /// </summary>
        public void SetType(string type)
        {
            // Unrecognised strings, including differently cased ones, fall back to Default. The
            // type should be set before ConnectChannelStatus, which checks it for WindowFunction.
            switch (type)
            {
                case "Mute":
                    this.type = GuiToggleType.Mute;
                    break;
                case "Inv":
                    this.type = GuiToggleType.Inv;
                    break;
                case "Noise":
                    this.type = GuiToggleType.Noise;
                    break;
                case "Sine":
                    this.type = GuiToggleType.Sine;
                    break;
                case "Light":
                    this.type = GuiToggleType.Light;
                    break;
                case "Sign":
                    this.type = GuiToggleType.Sign;
                    break;
                case "EqualizerMasterSwitch":
                    this.type = GuiToggleType.EqualizerMasterSwitch;
                    break;
                case "WindowFunction":
                    this.type = GuiToggleType.WindowFunction;
                    break;
                case "Preset":
                    this.type = GuiToggleType.Preset;
                    break;
                case "GeneratorSwitch":
                    this.type = GuiToggleType.GeneratorSwitch;
                    break;
                case "Phantom":
                    this.type = GuiToggleType.Phantom;
                    break;
                case "Plus24dBMic":
                    this.type = GuiToggleType.Plus24dBMic;
                    break;
                case "Plus12dB":
                    this.type = GuiToggleType.Plus12dB;
                    break;
                default:
                    this.type = GuiToggleType.Default;
                    break;
            }
        }

        /// <summary>
        /// Resets all connected datattypes
        /// </summary>
        public override void ResetToDefault()
        {
            // Setting Value alone only changes the display; ChangeConnectedData then pushes false
            // into every connected data object. ValueChanged is not raised.
            Value = false;
            ChangeConnectedData();
        }

        public void SetLinkId(int linkId)
        {
            this.linkId = linkId;
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                // Keeps at most 16 characters, e.g. a 20-character string becomes its first 16;
                // Render may shorten it further with an ellipsis.
                if (value.Length > 16)
                {
                    text = value.Substring(0, 16);
                }
                else
                {
                    text = value;
                }

                update = true;
            }
        }

        private bool linksEnabled = true;

        private Color color = CalderixColors.TextButtonUnpressed;

        /// <summary>
        /// The control takes the off image's size; the on image is assumed to match, since it is
        /// drawn into the same rectangle.
        /// </summary>
        public GuiToggleButton(Image off, Image on)
        {
            this.off = off;
            this.on = on;
            this.dimensions.Width = off.Width;
            this.dimensions.Height = off.Height;
            font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);
        }
        
        int fontOffsetX = 3;
        int fontOffsetY = 3;
        Font font;

        public void SetTinyFont()
        {
            font = new Font("Microsoft Sans Serif", 9, FontStyle.Regular, GraphicsUnit.Pixel);
        }

        public void ConnectData(DataType data)
        {
            // A null argument is ignored. The same object connected twice is added twice and its
            // events are subscribed twice.
            if (data != null)
            {
                //Copy the Connected Data
                lock (ConnectedData)
                {
                    ConnectedData.Add(data);
                }
                //Change event for Button, e.g. value from device
                data.NewData += new EventHandler(changed);
                // NewData re-evaluates the button through changed(); Removed drops the object from
                // ConnectedData.
                data.Removed += new EventHandler(data_Removed);

                //only for link options
                if(isLinkButton && data is Volume)
                {
                    // Only link buttons listen for LinkControl, which enables or disables the
                    // fader-following done in linkChange.
                    Volume v = (Volume)data;
                    v.LinkControl += new LinkEventHandler(GuiToggleButton_LinkControl);
                }
            }
        }

        /// <summary>
        /// Removes under the same lock used by every iteration over ConnectedData. The NewData and
        /// Removed subscriptions on the object are left in place.
        /// </summary>
        private void data_Removed(object sender, EventArgs e)
        {
            if (sender is DataType)
            {
                lock (ConnectedData)
                {
                    ConnectedData.Remove((DataType)sender);
                }
            }
        }

        private void GuiToggleButton_LinkControl(object sender, LinkEventArgs e)
        {
            linksEnabled = e.Enabled;
        }

        /// <summary>
        /// Same steps as the single-object overload for each item, except that null items are not
        /// skipped.
        /// </summary>
        public void ConnectData(List<DataType> dataList)
        {
            if (dataList != null)
            {
                foreach (DataType data in dataList)
                {
                    lock (ConnectedData)
                    {
                        ConnectedData.Add(data);
                    }
                    //Change event for Button, e.g. value from device
                    data.NewData += new EventHandler(changed);
                    data.Removed += new EventHandler(data_Removed);

                    //only for link options
                    if (isLinkButton && data is Volume)
                    {
                        Volume v = (Volume)data;
                        v.LinkControl += new LinkEventHandler(GuiToggleButton_LinkControl);
                    }
                }
            }
        }

        /// <summary>
        /// The first number registered for a device wins: a second call for the same device leaves
        /// the entry unchanged and returns false.
        /// </summary>
        public bool AddPresetFunction(int device, int nr)
        {
            if (presetList == null)
            {
                presetList = new Dictionary<int, int>();
            }

            if (!presetList.ContainsKey(device))
            {
                presetList.Add(device, nr);
                return true;
            }

            return false;
        }

        /// <summary>
        /// WindowFunction buttons ignore channel status, as does a null status. Handlers run in
        /// subscription order, so generator switches on inactive channels are turned off before
        /// changed() re-reads the data.
        /// </summary>
        public override void ConnectChannelStatus(ChannelStatus status)
        {
            if (type != GuiToggleType.WindowFunction && status != null)
            {
                this.status = status;
                this.status.Changed += new EventHandler(this.channelStatusChanged);
                this.status.Changed += new EventHandler(this.changed);
            }
        }

        private void channelStatusChanged(object sender, EventArgs e)
        {
            lock (ConnectedData)
            {
                foreach (DataType data in ConnectedData)
                {
                    // When a channel's status turns off, any GeneratorSwitch on that channel is
                    // forced off.
                    if (data is GeneratorSwitch && !status.GetChannelStatus( data.Channel))
                    {
                        ((GeneratorSwitch)data).On = false;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while the button is pressed, while a write-back is running, or while
        /// ExternalLock is set; all of this runs under the ConnectedData lock.
        /// </summary>
        protected override void changed(object sender, EventArgs e)
        {
            lock (ConnectedData)    //prevent changing while accessing
            {
                if (!locked && !soft_locked && !ExternalLock)
                {
                    //Work as a link button
                    if (isLinkButton)
                    {
                        foreach (DataType data in ConnectedData)
                        {
                            // For link buttons the status object must be connected, since
                            // status.Link2Ch is used without a null check.
                            if (data is Link)
                            {
                                Link l = (Link)data;
                                // An event from the Link itself makes the link the source: its
                                // state goes into Value and into the channel status. Any other
                                // sender makes the status the source, and its state is copied into
                                // the link.
                                if(sender == l)
                                {
                                    value = l.GetLink(linkId);
                                    status.Link2Ch = value;
                                }
                                else
                                {
                                    value = status.Link2Ch;
                                    l.SetLink(linkId, value);
                                }
                                
                                update = true;
                            }
                        }

                        //link changed => perform fader action
                        if (value)
                        {
                            // Only while the link is on do other volumes follow the sender's fader
                            // movement.
                            linkChange(sender);
                        }
                    }
                    //Work as a normal toggle button
                    else
                    {
                        // Starts true and is cleared by any data object that reports off, so the
                        // button shows on only when all counted data is on. For example, with
                        // three Volumes of which one is off, the result is false.
                        bool state = true;

                        //No channel connected
                        if (ConnectedData.Count == 0)
                        {
                            // With no data at all the button is off. With data that is all skipped
                            // below, state stays true.
                            state = false;
                        }

                        foreach (DataType data in ConnectedData)
                        {
                            //Spezial function: For the master toggle
                            if (data.EditOnlyIfChannelActive == true && isNoGroup)
                            {
                                //If its group it should always work!!
                                if(status.ChannelVisible(data.Channel))
                                {
                                    // In non-group mode, data marked EditOnlyIfChannelActive
                                    // counts only when its channel is visible; hidden channels
                                    // cannot pull the state to false.
                                    if (!changeFromData(data))
                                    {
                                        state = false;
                                    }
                                }
                            }
                            else
                            {
                                if (!changeFromData(data))
                                {
                                    state = false;
                                }
                            }
                        }

                        // Goes through the Value setter, so update is set only on a real change,
                        // or always for groups.
                        Value = state;
                    }
                }
            }
        }

        private void linkChange(object sender)
        {
            // When LinkControl has disabled links, the other volumes are left alone, but the
            // sender's delta is still reset below.
            if (linksEnabled)
            {
                // Suppresses changed() while the other faders are moved, so their own events do
                // not recurse into another link pass.
                soft_locked = true;

                if (sender is Volume)
                {
                    Volume send = (Volume)sender;

                    foreach (DataType data in ConnectedData)
                    {
                        // === Handle the Volumes ===
                        if (data != sender && data is Volume)
                        {
                            // Each other Volume is shifted by the sender's GainDelta rather than
                            // set to its gain, which keeps existing offsets: if the sender moved
                            // from -10 to -7 (delta 3), a linked fader at -20 goes to -17. The On
                            // flag is copied directly.
                            Volume sendTo = (Volume)data;

                            //Stereo-Linker: move the faders
                            sendTo.Gain += send.GainDelta;

                            sendTo.On = send.On;

                        }
                    }
                }

                soft_locked = false;
            }

            // === All Channels once handeld => reset new Value Flag ===
            {
                if (sender is Volume)
                {
                    // The delta is reset after every link pass, whether or not it was applied, so
                    // the next movement starts again from zero.
                    Volume send = (Volume)sender;
                    send.ResetDelta();
                }
            }
        }

        private bool changeFromData(DataType data)
        {
            // Each matching type test below overwrites state, and data of a type not listed stays
            // false. A Generator, for instance, reads true only for Noise or Sine buttons.
            bool state = false;     //store internal state default state off

            // For Volume, the button type picks the flag: Inv, Phantom, Plus24dBMic, Plus12dB, or
            // On for every other type such as Mute.
            if (data is Volume)
            {
                if (type == GuiToggleType.Inv)
                {
                    state = ((Volume)data).Inv;
                }
                else if (type == GuiToggleType.Phantom)
                {
                    state = ((Volume)data).Phantom;
                }
                else if (type == GuiToggleType.Plus24dBMic)
                {
                    state = ((Volume)data).Plus24dBMic;
                }
                else if (type == GuiToggleType.Plus12dB)
                {
                    state = ((Volume)data).Plus12dB;
                }
                else
                {
                    state = ((Volume)data).On;
                }
            }

            if (data is Routing)
            {
                if (type == GuiToggleType.Inv)
                {
                    state = ((Routing)data).Inv;
                }
                else
                {
                    state = ((Routing)data).On;
                }
            }

            if (data is Generator)
            {
                if (type == GuiToggleType.Noise)
                {
                    state = ((Generator)data).Noise;
                }
                else if (type == GuiToggleType.Sine)
                {
                    state = ((Generator)data).Sine;
                }
            }

            if (data is Xover)
            {
                state = ((Xover)data).On;
            }

            if (data is SystemDelay)
            {
                state = ((SystemDelay)data).On;
            }

            if (data is Dynamic)
            {
                state = ((Dynamic)data).On;
            }

            if (data is Gate)
            {
                state = ((Gate)data).On;
            }

            if (data is Filter)
            {
                state = ((Filter)data).On;
            }

            if (data is Standby)
            {
                state = ((Standby)data).IsStandby;
            }

            if (data is DisplayLight)
            {
                if (type == GuiToggleType.Light)
                {
                    state = ((DisplayLight)data).On;
                }
                else if (type == GuiToggleType.Sign)
                {
                    state = ((DisplayLight)data).Sign;
                }
            }

            if (data is Locks)
            {
                state = ((Locks)data).DisplayLock;
            }

            if (data is SlaveSub)
            {
                state = ((SlaveSub)data).On;
            }

            if (data is Mono)
            {
                state = ((Mono)data).On;
            }

            if (data is CardioidSwitch)
            {
                state = ((CardioidSwitch)data).On;
            }

            // Inverted: the button shows on while AmpAcStatus is false. update forces a redraw
            // even if Value ends up unchanged.
            if (data is BittnerAmpStatus)
            {
                //Amplifier AC status OFF message: Toggle back to off!
                state = !((BittnerAmpStatus)data).AmpAcStatus;
                update = true;
            }

            // Standby answer
            if (data is BittnerStandby)
            {
                // A BittnerStandby answer always reads as on.
                state = true;
            }


            if (data is CurrentPreset)
            {
                CurrentPreset cPreset = (CurrentPreset)data;

                // A preset button is on only when the device's current preset number equals the
                // number registered for that device, e.g. with entry {5: 3}, device 5 reporting
                // preset 3 gives true and preset 2 gives false.
                if(presetList!=null && presetList.ContainsKey(data.DeviceAddr))
                {
                    if (cPreset.Nr == presetList[data.DeviceAddr])
                    {
                        state = true;
                    }
                }
            }

            if(data is ErrorConfig)
            {
                state = ((ErrorConfig)data).On;
            }

            if(data is GeneratorSwitch)
            {
                state = ((GeneratorSwitch)data).On;
            }

            return state;
        }

        /// <summary>
        /// Returns true if any active Filter is On, i.e. an OR over the filters, unlike the AND in
        /// changed(). Data counts as active when its channel is visible, when no status is
        /// connected, or when the button is in group mode.
        /// </summary>
        private bool getEqualizerMasterSwitch()
        {
            bool state = false;

            if (ConnectedData.Count > 60)
            {
                Console.Write(" ");
            }

            lock (ConnectedData)
            {
                foreach (DataType data in ConnectedData)
                {
                    bool active = false;

                    if (status != null)
                    {
                        if (status.ChannelVisible(data.Channel))
                        {
                            active = true;
                        }
                    }
                    else
                    {
                        active = true;
                    }

                    if (isGroup)
                    {
                        active = true;
                    }

                    if (active && data is Filter && ((Filter)data).On)
                    {
                        state = true;
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// Same activity test as getEqualizerMasterSwitch, restricted to data of type T. Filters
        /// are ORed in EqualizerMasterSwitch mode and otherwise the last one wins; any Volume that
        /// is On forces true.
        /// </summary>
        private bool getValue<T>()
        {
            bool state = false;

            lock (ConnectedData)
            {
                foreach (DataType data in ConnectedData)
                {
                    bool active = false;

                    if (status != null)
                    {
                        if (status.ChannelVisible(data.Channel))
                        {
                            active = true;
                        }
                    }
                    else
                    {
                        active = true;
                    }

                    if (isGroup)
                    {
                        active = true;
                    }

                    if (active && data is T)
                    {
                        Filter filter = data as Filter;
                        if (filter != null)
                        {
                            if (type == GuiToggleType.EqualizerMasterSwitch)
                            {
                                if (filter.On)
                                {
                                    state = true;
                                }
                            }
                            else
                            {
                                state = filter.On;
                            }
                        }

                        Volume volume = data as Volume;
                        if (volume != null && volume.On)
                        {
                            state = true;
                        }
                    }
                }
            }

            return state;
        }

        public bool Value
        {
            get
            {
                return value;
            }
            set
            {
                // update is raised only on an actual change, so redraws are not requested for
                // repeated equal values.
                if (this.value != value)
                {
                    this.value = value;
                    update = true;
                }

                // Group buttons always request a redraw, since enabling or disabling channels can
                // change what they show without changing the value.
                if (isGroup)   //always update group type because channel enabling/disabling
                {
                    update = true;
                }
            }
        }

        /// <summary>
        /// Notifies each connected Volume that an edit is about to happen; it is called on a click
        /// before the new value is written.
        /// </summary>
        private void willEdit()
        {
            lock (ConnectedData)    //prevent changing while accessing
            foreach (DataType data in ConnectedData)
            {
                if (data is Volume)
                {
                    ((Volume)data).EmitWillEdit();
                }
            }
        }

        public override void MouseDown(GuiMouseEventArgs e)
        {
            if (e.NotCatched)
            {
                // A zero-size rectangle at the mouse location is intersected with the zoomed and
                // scrolled bounds, which amounts to a point hit test in view coordinates.
                Rectangle clk_detection_rect = new Rectangle(e.Location, new Size());

                if (RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y).IntersectsWith(clk_detection_rect))
                {
                    // Marks the event as consumed so elements checked later see NotCatched as
                    // false.
                    e.Catched();

                    // Only the left button toggles; the right button goes to rightMouseClick,
                    // which does nothing here and can be overridden.
                    if (e.Button == System.Windows.Forms.MouseButtons.Left)
                    {
                        //Special behaviour for Preset-Callbacks: If preset has been loaded switch toggle ON but cannot be switched off without loading a preset
                        if (type == GuiToggleType.Preset && value)
                        {
                            // A preset that is already on cannot be switched off by clicking; the
                            // click re-emits the event and re-sends the preset number, which loads
                            // the preset again.
                            locked = true;
                            EmitChangedEvent();
                            ChangeConnectedData();
                        }
                        //Normal Button behaviour
                        else
                        {
                            // The field is set directly rather than through Value, with update
                            // raised by hand; locked then blocks incoming data events until
                            // MouseUp.
                            value = !value;
                            update = true;
                            locked = true;

                            willEdit();

                            //Work as a link button
                            if (isLinkButton)
                            {
                                // Link buttons do not raise ValueChanged or call
                                // ChangeConnectedData; they only write the new state into each
                                // Link and status.Link2Ch, which needs a connected status.
                                lock (ConnectedData)    //prevent changing while accessing
                                foreach (DataType data in ConnectedData)
                                {
                                    if (data is Link)
                                    {
                                        Link l = (Link)data;

                                        //Change status and Link
                                        status.Link2Ch = value;
                                        l.SetLink(linkId, value);

                                        update = true;
                                    }
                                }
                            }
                            else
                            {
                                // Listeners are told first, then the new value is written into all
                                // connected data.
                                EmitChangedEvent();
                                ChangeConnectedData();
                            }
                        }
                    }
                    else if (e.Button == System.Windows.Forms.MouseButtons.Right)
                    {
                        rightMouseClick(new Point(e.X, e.Y));
                    }
                }
            }
        }

        protected virtual void rightMouseClick(Point mouse)
        {
        }

        public void EmitChangedEvent()
        {
            if (ValueChanged != null)
            {
                ToggleButtonEventArgs args = new ToggleButtonEventArgs(value);
                ValueChanged(this, args);
            }
        }

        public void ChangeConnectedData()
        {
            // While soft_locked is set, changed() returns at once, so the writes below do not read
            // data back into the button halfway through.
            soft_locked = true;
            lock (ConnectedData)    //prevent changing while accessing
            foreach (DataType data in ConnectedData)
            {
                bool state = false;

                //Special: Toggle button always changes if more than one channel 
                if (data.EditOnlyIfChannelActive == true && isNoGroup)
                {
                    // In non-group mode, data marked EditOnlyIfChannelActive is written only when
                    // its channel status is on. This uses GetChannelStatus, while changed() uses
                    // ChannelVisible.
                    if (status.GetChannelStatus(data.Channel))
                    {
                        state = true;
                    }
                }
                else
                {
                    state = true;
                }

                if (state)
                {
                    // In group mode each Volume write happens between DisableLinks and
                    // EnableLinks, so the volume's links are switched off while its flag is set.
                    if (data is Volume)
                    {
                        //Special for: Volume Button!
                        if (isGroup)
                        {
                            ((Volume)data).DisableLinks();
                        }

                        // Same type-to-flag mapping as in changeFromData, so a value written here
                        // is read back by the same rule.
                        if (type == GuiToggleType.Inv)
                        {
                            ((Volume)data).Inv = value;
                        }
                        else if (type == GuiToggleType.Phantom)
                        {
                            ((Volume)data).Phantom = value;
                        }
                        else if (type == GuiToggleType.Plus24dBMic)
                        {
                            ((Volume)data).Plus24dBMic = value;
                        }
                        else if (type == GuiToggleType.Plus12dB)
                        {
                            ((Volume)data).Plus12dB = value;
                        }
                        else
                        {
                            ((Volume)data).On = value;
                        }
                        

                        if (isGroup)
                        {
                            ((Volume)data).EnableLinks();
                        }
                    }

                    if (data is Routing)
                    {
                        if (type == GuiToggleType.Inv)
                        {
                            ((Routing)data).Inv = value;
                        }
                        else
                        {
                            ((Routing)data).On = value;
                        }
                        
                    }

                    if (data is Generator)
                    {
                        if (type == GuiToggleType.Noise)
                        {
                            ((Generator)data).Noise = value;
                        }
                        else if (type == GuiToggleType.Sine)
                        {
                            ((Generator)data).Sine = value;
                        }
                    }

                    if (data is Xover)
                    {
                        ((Xover)data).On = value;
                    }

                    if (data is SystemDelay)
                    {
                        ((SystemDelay)data).On = value;
                    }

                    if (data is Dynamic)
                    {
                        ((Dynamic)data).On = value;
                    }

                    if (data is Gate)
                    {
                        ((Gate)data).On = value;
                    }

                    if(data is GeneratorSwitch)
                    {
                        ((GeneratorSwitch)data).On = value;
                    }

                    if (data is Filter)
                    {
                        // An EqualizerMasterSwitch writes MasterOn, while Render derives the shown
                        // state from the filters' On flags via getEqualizerMasterSwitch.
                        if (type == GuiToggleType.EqualizerMasterSwitch)
                        {
                            ((Filter)data).MasterOn = value;
                        }
                        else
                        {
                            ((Filter)data).On = value;
                        }
                    }

                    if (data is Standby)
                    {
                        ((Standby)data).IsStandby = value;
                    }

                    if (data is DisplayLight)
                    {
                        if (type == GuiToggleType.Light)
                        {
                            ((DisplayLight)data).On = value;
                        }
                        else if (type == GuiToggleType.Sign)
                        {
                            ((DisplayLight)data).Sign = value;
                        }
                    }

                    if (data is Locks)
                    {
                        ((Locks)data).DisplayLock = value;
                    }

                    if (data is SlaveSub)
                    {
                        ((SlaveSub)data).On = value;
                    }

                    if (data is Mono)
                    {
                        ((Mono)data).On = value;
                    }

                    if (data is CardioidSwitch)
                    {
                        ((CardioidSwitch)data).On = value;
                    }

                    if (data is ErrorConfig)
                    {
                        ((ErrorConfig)data).On = value;
                    }

                    if (data is BittnerStandby)
                    {
                        ((BittnerStandby)data).Standby = value;
                    }

                    if (data is CurrentPreset)
                    {
                        CurrentPreset cPreset = (CurrentPreset)data;

                        // A preset number is written only when switching on; switching a preset
                        // button off leaves the device's current preset unchanged.
                        if (presetList != null && presetList.ContainsKey(data.DeviceAddr) && value)
                        {
                            cPreset.Nr = presetList[data.DeviceAddr];
                        }
                    }
                }
            }
            soft_locked = false;
        }

        /// <summary>
        /// Releases the press lock set in MouseDown, so data events can update the button again.
        /// </summary>
        public override void MouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            //Releause Locking !!
            locked = false;
        }

        public void SetTextColor(string name)
        {
            try
            {
                // Trim removes surrounding whitespace from the colour name before it is looked up
                // by name.
                this.color = Color.FromName(name.Trim());
            }
            catch
            {
                this.color = CalderixColors.TextButtonUnpressed;
            }
        }

        public void SetTextColor(Color color)
        {
            try
            {
                this.color = color;
            }
            catch
            {
                this.color = CalderixColors.TextButtonUnpressed;
            }
        }

        /// <summary>
        /// The offsets position the text relative to X and Y and also narrow the width available
        /// for it in Render.
        /// </summary>
        public void SetFont(Font font, int fontOffsetX, int fontOffsetY)
        {
            this.font = font;
            this.fontOffsetX = fontOffsetX;
            this.fontOffsetY = fontOffsetY;
        }

        public override void Render(Graphics g, ImageAttributes ia)
        {
            base.Render(g, ia);

            Image img;
            Color col = this.color;

            //Special getvalue for Equalizer
            if (type == GuiToggleType.EqualizerMasterSwitch)
            {
                // For this type the shown state is recomputed from the filters on every draw,
                // replacing whatever value was set before.
                value = getEqualizerMasterSwitch();
            }

            // These types draw nothing beyond the base rendering until at least one data object is
            // connected.
            if (type == GuiToggleType.GeneratorSwitch || type == GuiToggleType.Plus12dB || type == GuiToggleType.Plus24dBMic || type == GuiToggleType.Phantom)
            {
                if(ConnectedData.Count == 0)
                {
                    return;
                }
            }

            // The pressed state uses the on image and the fixed pressed text colour; otherwise the
            // colour set with SetTextColor is kept.
            if (value) {
                img = on;
                col = CalderixColors.TextButtonPressed;
            } else {
                img = off;
            }

            ImageAttributes atr = ia;
            // Dimmed drawing applies only when the inherited differentDataOnOff check returns true
            // for this type, and never to EqualizerMasterSwitch or link buttons.
            if(type != GuiToggleType.EqualizerMasterSwitch && !isLinkButton && differentDataOnOff(type))
            {
                ia = new ImageAttributes();
                ColorMatrix cm = new ColorMatrix();
                // Matrix33 scales the alpha channel, so the image is drawn at 40 percent opacity.
                cm.Matrix33 = 0.4f;
                ia.SetColorMatrix(cm);
            }

            g.DrawImage(img, dimensions, 0, 0, dimensions.Width, dimensions.Height, GraphicsUnit.Pixel, ia);
            drawBorder(g, img);
            // The ImageAttributes created for the faded draw is disposed, and ia points back at the
            // caller's.
            if (ia != atr) ia.Dispose();
            ia = atr;

            if (text != "")
            {
                string text = this.text;
                SizeF TextSize = g.MeasureString(text, font);
                // If the text is wider than the space left after fontOffsetX, characters are
                // removed from the end until the text plus "..." fits. For example, "Subwoofer
                // Left" may become "Subwoofer L...".
                if(TextSize.Width > Width - fontOffsetX)
                {
                    // Caps the loop at the original length, so text that never fits ends up as
                    // just "...".
                    int max = text.Length; //max iterations (Destruction of iterator after break)
                    for (int i = 0; i < max; i++)
                    {
                        TextSize = g.MeasureString((text + "..."), font);
                        if((TextSize.Width) < Width - fontOffsetX)
                        {
                            break;
                        }
                        text = text.Substring(0, text.Length - 1);
                    }
                    text = text + "...";
                }

                using (SolidBrush brush = new SolidBrush(col))
                    g.DrawString(text, font, brush, X + fontOffsetX, Y + fontOffsetY);
            }
        }
    }
}
