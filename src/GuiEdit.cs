/*
 * Shows a number bound to one or more device data objects, lets the user change it by dragging,
 * turning the wheel, pressing arrow or letter keys or typing digits, and writes the result back to
 * every connected object. The edit type chosen by SetType decides which property each data object
 * gives to changeFromData and takes from changeData, and which parser and formatter convert
 * between the number and the text. NewData events from the data and Changed events from the
 * channel status both go to changed, which refreshes the value only while the field is neither
 * active nor soft-locked. changeData holds that soft lock for as long as it writes. In relative
 * mode the field shows an offset starting at zero, adds each change to volumes and mirrors the
 * value to a connected fader.
 */
namespace Calderix.GUI
{
    using Calderix.Communication.Types;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.Windows.Forms;

    /// <summary>
    /// Keeps its value in internalValue, clamped to min..max, and keeps the shown string in text.
    /// The constructor rejects equal limits because the drag mapping divides by max - min.
    /// </summary>
    public class GuiEdit : GuiElementBase
    {
        /// <summary>
        /// Set by SetType. Every read, write, parse and format branch below is keyed on it, and
        /// Unknown makes Render draw the word error instead of the value.
        /// </summary>
        public GuiEditType editType;
        private Font font;
        private string text;
        private Color color;
        /// <summary>
        /// The constructor gives every new field this height and DefaultWidth as its width.
        /// </summary>
        public static int DefaultHeight = 15;
        public static int DefaultWidth = 30;
        /// <summary>
        /// True from a left press inside the field until the next mouse up or the next press
        /// elsewhere. MouseMove changes the value only while it is set.
        /// </summary>
        private bool locked;
        /// <summary>
        /// The drag position, clamped to 0..maxAngle before it becomes a value.
        /// </summary>
        private float currentAngle;
        /// <summary>
        /// The drag position that matches the value at the moment of the press. Pointer movement is
        /// added to it.
        /// </summary>
        private float angle;
        /// <summary>
        /// The pointer position at the press, in units of pixels / (zoom * mouseMoveFact). It is
        /// reset once the drag threshold is passed, so the value does not jump by the threshold
        /// distance.
        /// </summary>
        private int delta_x;
        private int delta_y;
        /// <summary>
        /// Optional image drawn behind the text, two pixels left of and three pixels above the text
        /// origin.
        /// </summary>
        public Image bg;
        /// <summary>
        /// The value as last written by changeData or set by SetValueFromRelative. changeData
        /// subtracts it from the new value to get the step that relative mode adds to volumes.
        /// </summary>
        private double prev_internalValue;
        /// <summary>
        /// The constructor sets '.' as the decimal separator, so parsing and formatting do not
        /// follow the machine culture. Both the comma and the period key type a '.' to match it.
        /// </summary>
        private NumberFormatInfo provider = new NumberFormatInfo();
        /// <summary>
        /// Backing field of editFieldValue. Read it through that property so the clamp applies.
        /// </summary>
        private double internalValue;
        /// <summary>
        /// These are the current limits. changed swaps them between the default limits and the
        /// relative range.
        /// </summary>
        private double min;
        private double max;
        /// <summary>
        /// Limits from the constructor. ConnectData can lower default_max for delay data, and
        /// changed copies these back into min and max.
        /// </summary>
        private double default_min;
        private double default_max;
        /// <summary>
        /// Divisor between a typed distance and the stored delay value. Typing 3.4342 stores 3.4342
        /// / 343.42 * 1000 = 10, and a stored 10 shows as 3.43.
        /// </summary>
        private const float c = 343.42f;
        /// <summary>
        /// Fader that receives this field's value while relative mode is active. It is set by
        /// ConnectFader.
        /// </summary>
        private GuiFader relativeFader;
        /// <summary>
        /// Full travel of a drag. MouseDown and MouseMove map the value range onto 0..265, linearly
        /// for most types and on a log scale for frequency.
        /// </summary>
        private const float maxAngle = 265f;
        /// <summary>
        /// Pointer coordinates are divided by zoom * 2, so at zoom 1 the angle moves one step for
        /// every two pixels.
        /// </summary>
        private const float mouseMoveFact = 2f;
        /// <summary>
        /// Set once the pointer has moved past the 5-unit threshold after a press. Before that,
        /// small jitter does not change the value.
        /// </summary>
        private bool mouseMoveActive;
        /// <summary>
        /// True once the first character has been typed. From then on Text holds user input that
        /// makeValue parses on Return, focus loss or a click. updateActive clears it.
        /// </summary>
        private bool keyPressed;
        /// <summary>
        /// While set, changed ignores incoming events. changeData sets it around its writes, so
        /// change events that arrive during the writes do not re-read the data and overwrite the
        /// value being sent.
        /// </summary>
        private bool soft_lock;
        /// <summary>
        /// Value stored by SetInitialValue and restored by ResetToDefault.
        /// </summary>
        private double defaultValue;

        /// <summary>
        /// Matches the string exactly and with case. Any other string, including null, gives
        /// Unknown, which Render shows as an error.
        /// </summary>
        public void SetType(string type)
        {
            switch (type)
            {
                case "Gain":
                    this.editType = GuiEditType.Gain;
                    return;

                case "Q":
                    this.editType = GuiEditType.Q;
                    return;

                case "Freq":
                    this.editType = GuiEditType.Freq;
                    return;
                case "PrecisionTime":
                    this.editType = GuiEditType.PrecisionTime;
                    return;

                case "Distance":
                    this.editType = GuiEditType.Distance;
                    return;

                case "Limit":
                    this.editType = GuiEditType.Limit;
                    return;

                case "Compress":
                    this.editType = GuiEditType.Compress;
                    return;

                case "Ratio":
                    this.editType = GuiEditType.Ratio;
                    return;

                case "Attack":
                    this.editType = GuiEditType.Attack;
                    return;

                case "Release":
                    this.editType = GuiEditType.Release;
                    return;

                case "Time":
                    this.editType = GuiEditType.Time;
                    return;

                default:
                    this.editType = GuiEditType.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Clamps on write. With min -20 and max 10, assigning 12 stores 10 and assigning -30
        /// stores -20. A NaN fails both comparisons and is stored as is.
        /// </summary>
        private double editFieldValue
        {
            get
            {
                return this.internalValue;
            }
            set
            {
                if (value > this.max)
                {
                    this.internalValue = this.max;
                }
                else if (value < this.min)
                {
                    this.internalValue = this.min;
                }
                else
                {
                    this.internalValue = value;
                }
            }
        }
        
        /// <summary>
        /// Adds the item under a lock on the list and then routes its NewData event to changed and
        /// its Removed event to data_Removed. A null argument does nothing. The same object passed
        /// twice is listed and subscribed twice.
        /// </summary>
        public void ConnectData(DataType data)
        {
            if (data != null)
            {
                lock (this.ConnectedData)
                {
                    // For delay data, default_max becomes the smallest MaxDelay of the new item
                    // and of every delay item already connected. If 500 is connected and 340
                    // arrives, the limit becomes 340. It reaches max only the next time changed
                    // runs outside relative mode.
                    if (data is SystemDelay)
                    {
                        float maxDelay = (float)((SystemDelay)data).MaxDelay;
                        foreach (DataType item in this.ConnectedData)
                        {
                            SystemDelay delay = item as SystemDelay;
                            if ((delay != null) && (delay.MaxDelay < maxDelay))
                            {
                                maxDelay = (float)delay.MaxDelay;
                            }
                        }
                        this.default_max = maxDelay;
                    }
                    this.ConnectedData.Add(data);
                }
                // The subscriptions are made after the lock is released. An event can call changed
                // only once the item is already in the list.
                data.NewData += new EventHandler(this.changed);
                data.Removed += new EventHandler(this.data_Removed);
            }
        }

        /// <summary>
        /// Same subscriptions as the single-item overload for each item. This overload does not
        /// take the lock and does not change default_max for delay items.
        /// </summary>
        public void ConnectData(List<DataType> dataList)
        {
            if (dataList != null)
            {
                foreach (DataType data in dataList)
                {
                    this.ConnectedData.Add(data);
                    data.NewData += new EventHandler(this.changed);
                    data.Removed += new EventHandler(this.data_Removed);
                }
            }
        }

        /// <summary>
        /// Takes the sender out of ConnectedData. A sender that is not a DataType is ignored.
        /// </summary>
        private void data_Removed(object sender, EventArgs e)
        {
            DataType data = sender as DataType;
            if (data != null)
            {
                this.ConnectedData.Remove(data);
            }
        }

        /// <summary>
        /// Stores the status and routes its Changed event to changed, so switching channel
        /// visibility refreshes the shown value. A null argument keeps the previous status.
        /// </summary>
        public override void ConnectChannelStatus(ChannelStatus status)
        {
            if (status != null)
            {
                this.status = status;
                this.status.Changed += new EventHandler(this.changed);
            }
        }

        public void ConnectFader(GuiFader relativeFader)
        {
            this.relativeFader = relativeFader;
        }

        /// <summary>
        /// Refreshes the value from the data. It is skipped while the user is editing (Active) or
        /// while changeData holds the soft lock, so a refresh cannot overwrite a value that is
        /// being typed, dragged or written.
        /// </summary>
        protected override void changed(object sender, EventArgs e)
        {
            
            if (!this.Active && !this.soft_lock)
            {
                // In relative mode the limits become the range computed by calculateRelativeRange,
                // and both the value and prev_internalValue return to zero. The next delta is then
                // measured from zero.
                if (this.getRelativeActive())
                {
                    this.calculateRelativeRange();
                    this.max = this.relativePositiveRange;
                    this.min = this.relativeNegativeRange;
                    this.editFieldValue = 0.0;
                    this.prev_internalValue = 0.0;
                    this.makeString();
                    this.update = true;
                }
                else
                {
                    // Restoring the default limits here is what applies a default_max lowered by
                    // ConnectData and ends a previous relative range.
                    this.max = this.default_max;
                    this.min = this.default_min;
                    // Each readable item overwrites the value in turn, so the last item that
                    // passes the checks decides what is shown. The catch turns a failed index read
                    // into a skipped item, for example when the list shrinks between the Count
                    // check and the read.
                    for (int i = 0; i < this.ConnectedData.Count; i++)
                    {
                        DataType data = null;
                        try
                        {
                            data = this.ConnectedData[i];
                        }
                        catch
                        {
                            data = null;
                        }
                        if (data != null)
                        {
                            // Items flagged EditOnlyIfChannelActive are read only when their
                            // channel is visible, and only outside a group. Other items are always
                            // read.
                            if (data.EditOnlyIfChannelActive && this.isNoGroup)
                            {
                                if (this.status.ChannelVisible(data.Channel))
                                {
                                    this.changeFromData(data);
                                    this.makeString();
                                }
                            }
                            else
                            {
                                this.changeFromData(data);
                                this.makeString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the connected items that an edit would affect. With displayedOnly the channel
        /// must be visible; without it the channel status must be on. These checks apply only to
        /// items flagged EditOnlyIfChannelActive outside a group.
        /// </summary>
        public List<DataType> GetActiveData(bool displayedOnly)
        {
            List<DataType> list = new List<DataType>();
            int deviceAddr = 0;
            int channel = 0;
            foreach (DataType data in this.ConnectedData)
            {
                // In a group with displayedOnly, the list is cleared whenever an item's device
                // address or channel differs from the previous item's. Only the last run of
                // matching items is kept: for items on (1,2), (1,2), (1,3), only the (1,3) item is
                // returned.
                if (displayedOnly && this.isGroup)
                {
                    if ((data.DeviceAddr != deviceAddr) || (data.Channel != channel))
                    {
                        list.Clear();
                    }
                    deviceAddr = data.DeviceAddr;
                    channel = data.Channel;
                }
                if ((data.EditOnlyIfChannelActive && this.isNoGroup) && displayedOnly)
                {
                    if (this.status.ChannelVisible(data.Channel))
                    {
                        list.Add(data);
                    }
                }
                else if (data.EditOnlyIfChannelActive && this.isNoGroup)
                {
                    if (this.status.GetChannelStatus(data.Channel))
                    {
                        list.Add(data);
                    }
                }
                else
                {
                    list.Add(data);
                }
            }
            return list;
        }



        /// <summary>
        /// Reads one property, chosen by the data type and editType, into the clamped value. Volume
        /// and Routing are read whatever the edit type. A type that matches no branch leaves the
        /// value unchanged. If an object passes more than one type test, the later assignment wins.
        /// </summary>
        private void changeFromData(DataType sender)
        {
            if (sender is Volume)
            {
                this.editFieldValue = ((Volume)sender).Gain;
            }
            if (sender is Routing)
            {
                this.editFieldValue = ((Routing)sender).Gain;
            }
            if (sender is Filter)
            {
                if (this.editType == GuiEditType.Gain)
                {
                    this.editFieldValue = ((Filter)sender).Gain;
                }
                if (this.editType == GuiEditType.Q)
                {
                    this.editFieldValue = ((Filter)sender).Q;
                }
                if (this.editType == GuiEditType.Freq)
                {
                    this.editFieldValue = ((Filter)sender).Freq;
                }
            }
            if (sender is Generator)
            {
                if (this.editType == GuiEditType.Gain)
                {
                    this.editFieldValue = ((Generator)sender).Gain;
                }
                if (this.editType == GuiEditType.Freq)
                {
                    this.editFieldValue = ((Generator)sender).Freq;
                }
            }
            if ((sender is Xover) && (this.editType == GuiEditType.Freq))
            {
                this.editFieldValue = ((Xover)sender).Frequency;
            }
            // Distance and PrecisionTime both read the same Delay value. Only makeString tells
            // them apart, converting it to a distance for display.
            if (sender is SystemDelay)
            {
                if (this.editType == GuiEditType.PrecisionTime)
                {
                    this.editFieldValue = ((SystemDelay)sender).Delay;
                }
                else if (this.editType == GuiEditType.Distance)
                {
                    this.editFieldValue = ((SystemDelay)sender).Delay;
                }
            }
            if (sender is Dynamic)
            {
                if (this.editType == GuiEditType.Limit)
                {
                    this.editFieldValue = ((Dynamic)sender).Limit;
                }
                if (this.editType == GuiEditType.Compress)
                {
                    this.editFieldValue = ((Dynamic)sender).Compress;
                }
                if (this.editType == GuiEditType.Ratio)
                {
                    this.editFieldValue = ((Dynamic)sender).Ratio;
                }
            }
            if (sender is DynamicTime)
            {
                if (this.editType == GuiEditType.Attack)
                {
                    this.editFieldValue = ((DynamicTime)sender).Attack;
                }
                if (this.editType == GuiEditType.Release)
                {
                    this.editFieldValue = ((DynamicTime)sender).Release;
                }
            }
            if ((sender is DynamicGain) && (this.editType == GuiEditType.Gain))
            {
                this.editFieldValue = ((DynamicGain)sender).Gain;
            }
            // A Gain-type field on a gate reads its threshold, and a Time-type field reads the
            // gate release.
            if ((sender is Gate) && (this.editType == GuiEditType.Gain))
            {
                this.editFieldValue = ((Gate)sender).Threshold;
            }
            if ((sender is GateTime) && (this.editType == GuiEditType.Time))
            {
                this.editFieldValue = ((GateTime)sender).Release;
            }
            if ((sender is XperienceSubLevel) && (this.editType == GuiEditType.Gain))
            {
                this.editFieldValue = ((XperienceSubLevel)sender).SubLevel;
            }
        }

        /// <summary>
        /// Commits typed text before it deactivates. updateActive clears keyPressed, so the order
        /// matters: reversed, the typed text would be dropped.
        /// </summary>
        public override void FocusLost()
        {
            if (this.keyPressed)
            {
                this.makeValue();
                this.makeString();
            }
            this.Active = false;
            this.updateActive();
            this.update = true;
        }

        /// <summary>
        /// Sets the flag that Render checks. While it is set, mixed data is not shown dimmed or in
        /// the warning color.
        /// </summary>
        public void EnableRelative(Image relative_background)
        {
            this.relative_enabled = true;
        }

        /// <summary>
        /// A press inside the field, when no other element has caught it, either starts a drag
        /// (left button) or commits and closes the edit (right button). A press elsewhere commits
        /// typed text and closes the field unless Ctrl is held.
        /// </summary>
        public override void MouseDown(GuiMouseEventArgs e)
        {
            this.mouseMoveActive = false;
            if (e.NotCatched)
            {
                RectangleF rect = RectangleTools.Zoom(this.dimensions, this.zoom, this.offset_x, this.offset_y, this.view_x, this.view_y);
                // A zero-size rectangle at the pointer turns IntersectsWith into a point test.
                // Because the test is strict, a point exactly on the left or top edge of the field
                // does not count as inside.
                if (rect.IntersectsWith(new Rectangle(e.Location, new Size())))
                {
                    e.Catched();
                    if (e.Button == MouseButtons.Left)
                    {
                        if (this.editType == GuiEditType.Freq)
                        {
                            // Frequency uses a log scale for the drag angle, the inverse of the
                            // mapping in MouseMove: 1000 Hz gives 265 * log10(991) / 4.31, about
                            // 184 of 265. A value at or below 9 makes Log10 return NaN or negative
                            // infinity.
                            this.angle = (float)Math.Round(maxAngle * (Math.Log10(this.editFieldValue - 9.0) / 4.31));
                        }
                        else
                        {
                            // Linear position of the value within the limits. With min -20, max 10
                            // and value 0, the angle is 265 * 20 / 30, about 176.7, rounded to
                            // 177.
                            this.angle = (float)Math.Round((maxAngle * (this.editFieldValue - this.min)) / (this.max - this.min));
                        }
                        // The pointer is stored in the same scaled units MouseMove uses, so the
                        // drag distance is measured consistently at any zoom.
                        this.delta_x = (int)(e.X / (this.zoom * mouseMoveFact));
                        this.delta_y = (int)(e.Y / (this.zoom * mouseMoveFact));
                        // Activating and locking here arms MouseMove. willEdit then tells volume
                        // data that an edit is starting.
                        this.Active = true;
                        this.locked = true;
                        this.willEdit();
                    }
                    else if (e.Button == MouseButtons.Right)
                    {
                        // Typed text is committed before the right-click hook runs, so
                        // rightMouseClick sees the final value.
                        if (this.keyPressed)
                        {
                            this.makeValue();
                            this.makeString();
                        }
                        this.Active = false;
                        this.locked = false;
                        this.updateActive();
                        this.update = true;
                        this.rightMouseClick(new Point(e.X, e.Y));
                    }
                }
                else
                {
                    // A press outside the field ends any drag and commits pending typed text. With
                    // Ctrl held, an active field stays active.
                    this.locked = false;
                    if (this.keyPressed)
                    {
                        this.makeValue();
                        this.makeString();
                    }
                    if (!this.ctrlPressed && this.Active)
                    {
                        this.Active = false;
                    }
                }
                this.updateActive();
            }
            else if (!this.ctrlPressed)
            {
                this.locked = false;
                if (this.Active)
                {
                    RectangleF rect = RectangleTools.Zoom(this.dimensions, this.zoom, this.offset_x, this.offset_y, this.view_x, this.view_y);
                    if (!rect.IntersectsWith(new Rectangle(e.Location, new Size())))
                    {
                        if (this.keyPressed)
                        {
                            this.makeValue();
                            this.makeString();
                        }
                        this.Active = false;
                        this.updateActive();
                        this.update = true;
                    }
                }
            }
        }

        /// <summary>
        /// Ending the drag here means the next drag has to pass the movement threshold again.
        /// </summary>
        public override void MouseUp(MouseEventArgs e)
        {
            this.locked = false;
            this.mouseMoveActive = false;
        }

        /// <summary>
        /// Converts pointer movement after a press into a new value and writes it at once.
        /// </summary>
        public override void MouseMove(MouseEventArgs e)
        {
            if (this.locked)
            {
                int x;
                int y;
                if (!this.mouseMoveActive)
                {
                    x = (int)(e.X / (this.zoom * mouseMoveFact));
                    y = (int)(e.Y / (this.zoom * mouseMoveFact));
                    // The threshold uses the sum of both axes. From a press at (50,50), moving to
                    // (53,53) gives |106 - 100| = 6, which starts the drag. Moving to (56,44)
                    // keeps the sum at 100 and does not.
                    if (Math.Abs((x + y) - (this.delta_x + this.delta_y)) > 5)
                    {
                        this.mouseMoveActive = true;
                        this.delta_x = (int)(e.X / (this.zoom * mouseMoveFact));
                        this.delta_y = (int)(e.Y / (this.zoom * mouseMoveFact));
                    }
                }
                else
                {
                    // Moving right or up raises the angle; moving left or down lowers it. From
                    // angle 177, moving 10 units right and 4 up gives 177 + 10 + 4 = 191.
                    this.currentAngle = (this.angle + ((int)(e.X / (this.zoom * mouseMoveFact)) - this.delta_x)) - ((int)(e.Y / (this.zoom * mouseMoveFact)) - this.delta_y);
                    if (this.currentAngle < 0f)
                    {
                        this.currentAngle = 0f;
                    }
                    if (this.currentAngle > maxAngle)
                    {
                        this.currentAngle = maxAngle;
                    }
                    if (this.editType == GuiEditType.Freq)
                    {
                        // Inverse of the log mapping in MouseDown: angle 0 gives 10^0 + 9 = 10 Hz
                        // and angle 265 gives 10^4.31 + 9, about 20426 Hz, before the setter
                        // clamps it to min..max.
                        this.editFieldValue = (float)Math.Pow(10.0, 4.31 * (this.currentAngle / maxAngle)) + 9f;
                    }
                    else
                    {
                        // Inverse of the press mapping. With limits -20..10, angle 191 gives 30 *
                        // 191 / 265 - 20, about 1.62.
                        this.editFieldValue = ((this.max - this.min) * (this.currentAngle / maxAngle)) + this.min;
                    }
                    this.makeString();
                    // on = true, so filters, crossovers, delays, dynamics and gates are switched
                    // on while they are dragged.
                    this.changeData(true);
                }
            }
        }

        /// <summary>
        /// Only Volume items are notified. They are told before the first drag write, once per left
        /// press inside the field.
        /// </summary>
        private void willEdit()
        {
            foreach (DataType data in this.ConnectedData)
            {
                if (data is Volume)
                {
                    ((Volume)data).EmitWillEdit();
                }
            }
        }

        /// <summary>
        /// No-op hook for derived fields. It is called after the field has been deactivated, with
        /// the pointer position of the right click.
        /// </summary>
        protected virtual void rightMouseClick(Point mouse)
        {
        }

        /// <summary>
        /// Sets the active or idle text color and clears keyPressed. Any pending typed text is no
        /// longer parsed after this, so callers run makeValue before it when they mean to commit.
        /// </summary>
        private void updateActive()
        {
            if (this.Active)
            {
                this.TextColor = CalderixColors.TextEditActive;
            }
            else
            {
                this.TextColor = CalderixColors.TextEdit;
            }
            this.keyPressed = false;
        }

        /// <summary>
        /// Works only while the field is active. A negative delta makes one step down and zero or a
        /// positive delta makes one step up, whatever the magnitude.
        /// </summary>
        public override void MouseWheel(MouseEventArgs e)
        {
            if (this.Active)
            {
                if (e.Delta < 0)
                {
                    this.decrement();
                }
                else
                {
                    this.increment();
                }
            }
        }

        /// <summary>
        /// With Ctrl, V pastes clipboard text of up to five characters and commits it at once, and
        /// C copies the shown text. Without modifiers, the editing keys below apply.
        /// </summary>
        public override void KeyDown(KeyEventArgs e)
        {
            if (e.Control && this.Active)
            {
                if (e.KeyCode == Keys.V)
                {
                    IDataObject dataObject = Clipboard.GetDataObject();
                    if (dataObject.GetDataPresent(DataFormats.Text))
                    {
                        string str = (string)dataObject.GetData(DataFormats.Text);
                        // Longer clipboard text is ignored and the field keeps its text. Pasted
                        // text replaces the field's text without setting keyPressed.
                        if (str.Length <= 5)
                        {
                            this.Text = str;
                            this.makeValue();
                            this.makeString();
                        }
                    }
                }
                else if (e.KeyCode == Keys.C)
                {
                    Clipboard.SetDataObject(this.Text);
                }
            }
            if ((this.Active && !e.Alt) && (!e.Control && !e.Shift))
            {
                switch (e.KeyCode)
                {
                    // Return sends only typed text; without it the field just closes.
                    case Keys.Return:
                        if (this.keyPressed)
                        {
                            this.makeValue();
                        }
                        this.makeString();
                        this.Active = false;
                        this.updateActive();
                        break;

                    // Escape discards typed text by rebuilding the string from the unchanged
                    // value. Nothing is written to the data.
                    case Keys.Escape:
                        this.makeString();
                        this.Active = false;
                        this.updateActive();
                        break;

                    // Backspace does not call firstKeyPress. Trimming the shown value without
                    // typing a character leaves keyPressed false, so Return rebuilds the string
                    // instead of parsing it.
                    case Keys.Back:
                        if (this.Text.Length > 0)
                        {
                            this.Text = this.Text.Substring(0, this.Text.Length - 1);
                        }
                        break;

                    case Keys.Up:
                        this.increment();
                        break;

                    case Keys.Down:
                        this.decrement();
                        break;

                    // D and U give the same single steps as the down and up arrows.
                    case Keys.D:
                        this.decrement();
                        break;

                    case Keys.U:
                        this.increment();
                        break;

                    // Only a frequency field accepts k, only after typing has started, only once
                    // and only while the text is under five characters. freqToValue reads "2k" as
                    // 2000 and "1k5" as 1500.
                    case Keys.K:
                        if ((((this.Text.Length < 5) && (this.editType == GuiEditType.Freq)) && this.keyPressed) && !this.Text.Contains("k"))
                        {
                            this.Text = this.Text + "k";
                        }
                        break;

                    default:
                        // The first typed key is always accepted, because firstKeyPress clears the
                        // long formatted value. After that a key is taken only while the text is
                        // under six characters, so at most six are typed.
                        if ((this.Text.Length < 6) || !this.keyPressed)
                        {
                            switch (e.KeyCode)
                            {
                                case Keys.D0:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "0";
                                    break;

                                case Keys.D1:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "1";
                                    break;

                                case Keys.D2:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "2";
                                    break;

                                case Keys.D3:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "3";
                                    break;

                                case Keys.D4:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "4";
                                    break;

                                case Keys.D5:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "5";
                                    break;

                                case Keys.D6:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "6";
                                    break;

                                case Keys.D7:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "7";
                                    break;

                                case Keys.D8:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "8";
                                    break;

                                case Keys.D9:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "9";
                                    break;

                                case Keys.NumPad0:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "0";
                                    break;

                                case Keys.NumPad1:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "1";
                                    break;

                                case Keys.NumPad2:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "2";
                                    break;

                                case Keys.NumPad3:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "3";
                                    break;

                                case Keys.NumPad4:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "4";
                                    break;

                                case Keys.NumPad5:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "5";
                                    break;

                                case Keys.NumPad6:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "6";
                                    break;

                                case Keys.NumPad7:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "7";
                                    break;

                                case Keys.NumPad8:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "8";
                                    break;

                                case Keys.NumPad9:
                                    this.firstKeyPress();
                                    this.Text = this.Text + "9";
                                    break;

                                case Keys.Decimal:
                                    this.firstKeyPress();
                                    this.Text = this.Text + ".";
                                    break;

                                // Signs are accepted only for Gain, Limit and Compress. Other
                                // types ignore the plus and minus keys.
                                case Keys.Subtract:
                                    if ((this.editType == GuiEditType.Gain) || (this.editType == GuiEditType.Limit) || (this.editType == GuiEditType.Compress))
                                    {
                                        this.firstKeyPress();
                                        this.Text = this.Text + "-";
                                    }
                                    break;

                                case Keys.Add:
                                    if ((this.editType == GuiEditType.Gain) || (this.editType == GuiEditType.Limit) || (this.editType == GuiEditType.Compress))
                                    {
                                        this.firstKeyPress();
                                        this.Text = this.Text + "+";
                                    }
                                    break;

                                case Keys.Multiply:
                                    break;

                                case Keys.Separator:
                                    break;

                                default:
                                    break;
                            }

                            // The OEM punctuation keys are matched here by key value. Comma and
                            // period both append '.', the separator the provider parses.
                            Keys keyVal = (Keys)e.KeyValue;

                            switch (keyVal)
                            {
                                case Keys.Oemplus:
                                    if ((this.editType == GuiEditType.Gain) || (this.editType == GuiEditType.Limit) || (this.editType == GuiEditType.Compress))
                                    {
                                        this.firstKeyPress();
                                        this.Text = this.Text + "+";
                                    }
                                    break;

                                case Keys.Oemcomma:
                                    this.firstKeyPress();
                                    this.Text = this.Text + ".";
                                    break;
                                case Keys.OemMinus:
                                    if ((this.editType == GuiEditType.Gain) || (this.editType == GuiEditType.Limit) || (this.editType == GuiEditType.Compress))
                                    {
                                        this.firstKeyPress();
                                        this.Text = this.Text + "-";
                                    }
                                    break;

                                case Keys.OemPeriod:
                                    this.firstKeyPress();
                                    this.Text = this.Text + ".";
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The first typed character replaces the formatted value instead of being appended to it.
        /// </summary>
        private void firstKeyPress()
        {
            if (!this.keyPressed)
            {
                this.keyPressed = true;
                this.Text = "";
            }
        }

        /// <summary>
        /// Frequency steps grow with the value: 1000 becomes 1021 and 100 becomes 103. Time steps
        /// by 1 and other types by 0.1. The setter clamps the result, and it is written at once.
        /// </summary>
        private void increment()
        {
            if (this.editType == GuiEditType.Freq)
            {
                this.editFieldValue = (this.editFieldValue * 1.02) + 1.0;
            }
            else if (this.editType == GuiEditType.Time)
            {
                this.editFieldValue += 1.0;
            }
            else
            {
                this.editFieldValue += 0.1;
            }
            this.makeString();
            this.changeData(true);
        }

        private void decrement()
        {
            if (this.editType == GuiEditType.Freq)
            {
                // Not an exact inverse of increment: 1000 goes to 1000 / 1.02 - 1, about 979.39,
                // and 1021 comes back to about 999.98.
                this.editFieldValue = (this.editFieldValue / 1.02) - 1.0;
            }
            else if (this.editType == GuiEditType.Time)
            {
                this.editFieldValue -= 1.0;
            }
            else
            {
                this.editFieldValue -= 0.1;
            }
            this.makeString();
            this.changeData(true);
        }

        /// <summary>
        /// Parses the typed text with the parser for editType and writes the result. Every parser
        /// returns 0 on bad input, which the setter then clamps: with limits 20..20000, a failed
        /// frequency entry becomes 20.
        /// </summary>
        private void makeValue()
        {
            double value = 0.0;
            switch (this.editType)
            {
                case GuiEditType.Gain:
                    value = this.gainToValue(this.Text);
                    break;

                case GuiEditType.Q:
                    value = this.qToValue(this.Text);
                    break;

                case GuiEditType.Freq:
                    value = this.freqToValue(this.Text);
                    break;

                case GuiEditType.PrecisionTime:
                    value = this.precisionTimeToValue(this.Text);
                    break;

                case GuiEditType.Distance:
                    value = this.distanceToValue(this.Text);
                    break;

                case GuiEditType.Limit:
                    value = this.gainToValue(this.Text);
                    break;

                case GuiEditType.Compress:
                    value = this.gainToValue(this.Text);
                    break;

                case GuiEditType.Ratio:
                    value = this.ratioToValue(this.Text);
                    break;

                case GuiEditType.Attack:
                    value = this.timeToValue(this.Text);
                    break;

                case GuiEditType.Release:
                    value = this.timeToValue(this.Text);
                    break;

                case GuiEditType.Time:
                    value = this.intTimeToValue(this.Text);
                    break;
            }
            this.editFieldValue = value;
            // noLink = true makes volume writes of typed values run with links disabled.
            this.changeData(true, true);
        }

        /// <summary>
        /// Used to mirror another control's value. prev_internalValue is set to match, so the next
        /// changeData delta is measured from here, and nothing is written to the data.
        /// </summary>
        public void SetValueFromRelative(double value)
        {
            this.editFieldValue = value;
            this.prev_internalValue = this.editFieldValue;
            this.makeString();
        }

        public void BeginSoftLock()
        {
            this.soft_lock = true;
        }

        public void EndSoftLock()
        {
            this.soft_lock = false;
        }

        private void changeData(bool on)
        {
            this.changeData(on, false);
        }

        /// <summary>
        /// Writes the current value to every connected item the channel checks allow. on decides
        /// whether some types are switched on. noLink brackets volume writes with DisableLinks and
        /// EnableLinks. Both locks are held for the whole loop.
        /// </summary>
        private void changeData(bool on, bool noLink)
        {
            bool relative = this.getRelativeActive();

            // The delta is taken before prev_internalValue is updated. Moving from 0 to 1.5 adds
            // 1.5 to each volume gain, and moving on to 2.0 adds 0.5.
            double delta = this.editFieldValue - this.prev_internalValue;

            this.prev_internalValue = this.editFieldValue;
            // The fader is soft-locked and given the same value first, so its own refresh does not
            // react to the volume writes that follow.
            if (relative && (this.relativeFader != null))
            {
                this.relativeFader.BeginSoftLock();
                this.relativeFader.SetValueFromRelative(this.editFieldValue);
            }
            this.BeginSoftLock();
            foreach (DataType data in this.ConnectedData)
            {
                bool write = false;
                // Writing checks GetChannelStatus, while changed reads only visible channels.
                // Outside a group a flagged item is written only when its channel status is on.
                if (data.EditOnlyIfChannelActive && this.isNoGroup)
                {
                    if (this.status.GetChannelStatus(data.Channel))
                    {
                        write = true;
                    }
                }
                else
                {
                    write = true;
                }
                if (write)
                {
                    if (data is Volume)
                    {
                        if (noLink)
                        {
                            ((Volume)data).DisableLinks();
                        }
                        // In relative mode each volume keeps its own gain and is shifted by the
                        // delta. Otherwise every volume gets the same absolute gain.
                        if (relative)
                        {
                            ((Volume)data).Gain += delta;
                        }
                        else
                        {
                            ((Volume)data).Gain = this.editFieldValue;
                        }
                        if (noLink)
                        {
                            ((Volume)data).EnableLinks();
                        }
                    }
                    // Routing gain is written as an absolute value for any edit type, even in
                    // relative mode.
                    if (data is Routing)
                    {
                        ((Routing)data).Gain = this.editFieldValue;
                    }
                    if (data is Filter)
                    {
                        if (this.editType == GuiEditType.Gain)
                        {
                            ((Filter)data).Gain = this.editFieldValue;
                        }
                        if (this.editType == GuiEditType.Freq)
                        {
                            ((Filter)data).Freq = (int)Math.Round(this.editFieldValue);
                        }
                        if (this.editType == GuiEditType.Q)
                        {
                            ((Filter)data).Q = this.editFieldValue;
                        }
                        if (on)
                        {
                            ((Filter)data).On = true;
                        }
                    }
                    if (data is Generator)
                    {
                        if (this.editType == GuiEditType.Gain)
                        {
                            ((Generator)data).Gain = this.editFieldValue;
                        }
                        if (this.editType == GuiEditType.Freq)
                        {
                            ((Generator)data).Freq = (int)Math.Round(this.editFieldValue);
                        }
                    }
                    if ((data is Xover) && (this.editType == GuiEditType.Freq))
                    {
                        ((Xover)data).Frequency = (int)Math.Round(this.editFieldValue);
                        if (on)
                        {
                            ((Xover)data).On = true;
                        }
                    }
                    // Delay is written for any edit type, so Distance and PrecisionTime fields
                    // both store the delay value.
                    if (data is SystemDelay)
                    {
                        ((SystemDelay)data).Delay = this.editFieldValue;
                        if (on)
                        {
                            ((SystemDelay)data).On = true;
                        }
                    }
                    if (data is Dynamic)
                    {
                        switch (this.editType)
                        {
                            case GuiEditType.Limit:
                                ((Dynamic)data).Limit = this.editFieldValue;
                                break;

                            case GuiEditType.Compress:
                                ((Dynamic)data).Compress = this.editFieldValue;
                                break;

                            case GuiEditType.Ratio:
                                ((Dynamic)data).Ratio = this.editFieldValue;
                                break;
                        }
                        if (on)
                        {
                            ((Dynamic)data).On = true;
                        }
                    }
                    if (data is DynamicTime)
                    {
                        switch (this.editType)
                        {
                            case GuiEditType.Attack:
                                ((DynamicTime)data).Attack = this.editFieldValue;
                                break;

                            case GuiEditType.Release:
                                ((DynamicTime)data).Release = this.editFieldValue;
                                break;
                        }
                    }
                    if (data is DynamicGain)
                    {
                        switch (this.editType)
                        {
                            case GuiEditType.Gain:
                                ((DynamicGain)data).Gain = this.editFieldValue;
                                break;
                        }
                    }
                    if (data is Gate)
                    {
                        switch (this.editType)
                        {
                            case GuiEditType.Gain:
                                ((Gate)data).Threshold = this.editFieldValue;
                                if (on)
                                {
                                    ((Gate)data).On = true;
                                }
                                break;
                        }
                    }
                    if (data is GateTime)
                    {
                        switch (this.editType)
                        {
                            // The release is cast to int, which truncates: 12.9 becomes 12.
                            case GuiEditType.Time:
                                ((GateTime)data).Release = (int)this.editFieldValue;
                                break;
                        }
                    }

                    if (data is XperienceSubLevel)
                    {
                        switch (this.editType)
                        {
                            case GuiEditType.Gain:
                                ((XperienceSubLevel)data).SubLevel = this.editFieldValue;
                                break;
                        }
                    }
                }
            }
            // The field's lock is released before the fader's, and both only after every item has
            // been written.
            this.EndSoftLock();
            if (relative && (this.relativeFader != null))
            {
                this.relativeFader.EndSoftLock();
            }
        }

        /// <summary>
        /// Formats the value for the current editType. Limit and Compress share the gain format.
        /// For Unknown the text is left unchanged.
        /// </summary>
        private void makeString()
        {
            if (((this.editType == GuiEditType.Gain) || (this.editType == GuiEditType.Limit)) || (this.editType == GuiEditType.Compress))
            {
                this.Text = this.valueToGain(this.editFieldValue);
            }
            else if (this.editType == GuiEditType.Q)
            {
                this.Text = this.valueToQ(this.editFieldValue);
            }
            else if (this.editType == GuiEditType.Ratio)
            {
                this.Text = this.valueToRatio(this.editFieldValue);
            }
            else if ((this.editType == GuiEditType.Attack) || (this.editType == GuiEditType.Release))
            {
                this.Text = this.valueToTime(this.editFieldValue);
            }
            else if (this.editType == GuiEditType.Time)
            {
                this.Text = this.valueToIntTime(this.editFieldValue);
            }
            else if (this.editType == GuiEditType.Freq)
            {
                this.Text = this.valueToFreq(this.editFieldValue);
            }
            else if (this.editType == GuiEditType.PrecisionTime)
            {
                this.Text = this.valueToPrecisionTime(this.editFieldValue);
            }
            else if (this.editType == GuiEditType.Distance)
            {
                // Distance fields store a delay and show it converted by c. A delay of 10 shows as
                // 3.43.
                this.Text = this.valueToDistanceFromPrecisionTime(this.editFieldValue);
            }
        }

        /// <summary>
        /// The default is stored as given, while the shown value is clamped by the current limits.
        /// Nothing is written to the data.
        /// </summary>
        public void SetInitialValue(double value)
        {
            this.defaultValue = value;
            this.editFieldValue = value;
            this.makeString();
            this.update = true;
        }

        /// <summary>
        /// Trims and lowercases the text. A trailing k multiplies by 1000, and a k inside the
        /// number acts as the decimal point. "12k" gives 12000, "1k2" gives 1200, and anything that
        /// fails to parse gives 0.
        /// </summary>
        private double freqToValue(string freq)
        {
            double value;
            try
            {
                freq = freq.Trim();
                freq = freq.ToLower();
                if (freq.EndsWith("k"))
                {
                    freq = freq.Substring(0, freq.Length - 1);
                    value = Convert.ToDouble(freq, this.provider);
                    value *= 1000.0;
                    return value;
                }
                if (freq.Contains("k"))
                {
                    freq = freq.Replace('k', '.');
                    value = Convert.ToDouble(freq, this.provider);
                    value *= 1000.0;
                    return value;
                }
                value = Convert.ToDouble(freq, this.provider);
            }
            catch
            {
                value = 0.0;
            }
            return value;
        }

        /// <summary>
        /// The provider accepts a leading sign, so "+3.5" gives 3.5 and "-6" gives -6. Empty or
        /// malformed text gives 0.
        /// </summary>
        private double gainToValue(string gain)
        {
            try
            {
                return Convert.ToDouble(gain, this.provider);
            }
            catch
            {
                return 0.0;
            }
        }

        private double qToValue(string q)
        {
            try
            {
                return Convert.ToDouble(q, this.provider);
            }
            catch
            {
                return 0.0;
            }
        }

        private double ratioToValue(string q)
        {
            try
            {
                return Convert.ToDouble(q, this.provider);
            }
            catch
            {
                return 0.0;
            }
        }

        private double precisionTimeToValue(string time)
        {
            try
            {
                return Convert.ToDouble(time, this.provider);
            }
            catch
            {
                return 0.0;
            }
        }

        private double timeToValue(string time)
        {
            try
            {
                return Convert.ToDouble(time, this.provider);
            }
            catch
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Math.Round here rounds halves to the even neighbour, so "2.5" gives 2 and "3.5" gives 4.
        /// </summary>
        private double intTimeToValue(string time)
        {
            double value;
            try
            {
                value = Convert.ToDouble(time, this.provider);
                value = Math.Round(value);
            }
            catch
            {
                value = 0.0;
            }
            return value;
        }

        /// <summary>
        /// Converts a typed distance into the stored delay value. "3.4342" gives 10.
        /// </summary>
        private double distanceToValue(string distance)
        {
            double value;
            try
            {
                value = Convert.ToDouble(distance, this.provider);
                value = ((value / c) * 1000.0);
            }
            catch
            {
                value = 0.0;
            }
            return value;
        }

        /// <summary>
        /// The value is rounded to whole hertz before the format is chosen. 850 shows as "850",
        /// 999.6 rounds to 1000 and shows as "1.00k", and 15234 shows as "15.2k".
        /// </summary>
        private string valueToFreq(double freq)
        {
            string unit = "";
            string format = "0";
            freq = Math.Round(freq);
            if (freq >= 10000.0)
            {
                format = "0.0";
            }
            else if (freq >= 1000.0)
            {
                format = "0.00";
            }
            if (freq >= 1000.0)
            {
                freq /= 1000;
                unit = "k";
            }
            return (freq.ToString(format, this.provider) + unit);
        }

        private string valueToQ(double q)
        {
            return q.ToString("0.0", this.provider);
        }

        private string valueToRatio(double ratio)
        {
            return ratio.ToString("0.0", this.provider);
        }

        private string valueToTime(double time)
        {
            return time.ToString("0.0", this.provider);
        }

        private string valueToIntTime(double time)
        {
            return time.ToString("0", this.provider);
        }

        /// <summary>
        /// Shows two decimals up to 99.99 and one above. 12.3 shows as "12.30" and 120.456 as
        /// "120.5".
        /// </summary>
        private string valueToPrecisionTime(double time)
        {
            if (time > 99.99)
            {
                return time.ToString("0.0", this.provider);
            }
            return time.ToString("0.00", this.provider);
        }

        private string valueToDistanceFromPrecisionTime(double time)
        {
            time = ((time / 1000.0) * c);
            return time.ToString("0.00", this.provider);
        }

        /// <summary>
        /// Positive values get an explicit plus sign and zero has none. 0.04 is still positive, so
        /// it shows as "+0.0", while 0 shows as "0.0".
        /// </summary>
        private string valueToGain(double gain)
        {
            string str = "";
            if (gain > 0.0)
            {
                str = "+";
            }
            str = str + gain.ToString("0.0", this.provider);
            return str;
        }

        /// <summary>
        /// Sets the update flag only when the text actually changes, so repeated makeString calls
        /// with the same value do not mark the field for redraw.
        /// </summary>
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                if (value != this.text)
                {
                    this.text = value;
                    this.update = true;
                }
            }
        }

        public Color TextColor
        {
            get
            {
                return this.color;
            }
            set
            {
                if (this.color != value)
                {
                    this.color = value;
                    this.update = true;
                }
            }
        }

        /// <summary>
        /// Restores the stored default and writes it with on = false, so the reset does not switch
        /// units on. noLink = true makes volume writes run with links disabled.
        /// </summary>
        public override void ResetToDefault()
        {
            this.editFieldValue = this.defaultValue;
            this.makeString();
            this.update = true;
            this.changeData(false, true);
        }

        /// <summary>
        /// The limits are assigned before the equality check. An equal pair throws, because the
        /// drag mapping divides by max - min.
        /// </summary>
        public GuiEdit(double min, double max)
        {
            this.min = min;
            this.max = max;
            this.default_min = min;
            this.default_max = max;
            if (min == max)
            {
                throw new Exception("min and max equals - not set?");
            }
            this.text = "";
            this.color = CalderixColors.TextEdit;
            this.font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            this.dimensions.Width = DefaultWidth;
            this.dimensions.Height = DefaultHeight;
            this.provider.NumberDecimalSeparator = ".";
        }

        private void initProvider()
        {
            this.provider.NumberDecimalSeparator = ".";
            this.provider.PositiveSign = "+";
            this.provider.NegativeSign = "-";
        }

        /// <summary>
        /// When the connected items hold different values and relative mode is off, the text turns
        /// to the warning color in high contrast. Otherwise the background is drawn with its alpha
        /// scaled to 0.3. DrawString does not take the image attributes, so that dimming affects
        /// only the background image.
        /// </summary>
        public override void Render(Graphics g, ImageAttributes ia)
        {
            base.Render(g, ia);
            ImageAttributes given = ia;
            Color color = this.color;
            if (!this.relative_enabled && this.differentData(this.editType))
            {
                if (CalderixColors.HighContrast)
                {
                    color = CalderixColors.TextEditWarning;
                }
                else
                {
                    ia = new ImageAttributes();
                    ColorMatrix newColorMatrix = new ColorMatrix();
                    newColorMatrix.Matrix33 = 0.3f;
                    ia.SetColorMatrix(newColorMatrix);
                }
            }
            if (this.bg != null)
            {
                Rectangle destRect = new Rectangle(this.X - 2, this.Y - 3, this.bg.Width, this.bg.Height);
                g.DrawImage(this.bg, destRect, 0, 0, this.bg.Width, this.bg.Height, GraphicsUnit.Pixel, ia);
                this.drawBorder(g, this.bg, destRect);
            }
            if (this.editType == GuiEditType.Unknown)
            {
                using (SolidBrush brush = new SolidBrush(Color.Red))
                    g.DrawString("error", this.font, brush, this.X, this.Y);
            }
            else
            {
                using (SolidBrush brush = new SolidBrush(color))
                    g.DrawString(this.text, this.font, brush, this.X, this.Y);
            }
            // Only attributes created here are disposed. The caller's object is left alone.
            if (ia != given)
            {
                ia.Dispose();
            }
        }
    }
}
