/*
 * A vertical fader that maps a float value, labelled in dB, to the knob's Y position between
 * origin_y (min_value) and origin_y - range (max_value), and writes dragged values into the
 * connected gain objects. Notifications from connected data or the channel status run through
 * changed, which reads a gain back through changeFromData into Value, and Value repositions the
 * knob via setPos. A drag runs MouseDown, then MouseMove, then MouseUp: MouseDown sets locked,
 * MouseMove turns Y back into a value and pushes it to each connected entry, and MouseUp clears
 * the lock. While locked or soft-locked, changed ignores incoming notifications, so the knob
 * follows only the mouse or the relative edit field. In log mode the scale is two linear pieces
 * that meet at 0 dB, which sits fader_zero_point pixels above origin_y.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Calderix.Communication.Types;

namespace Calderix.GUI
{
    /// <summary>
    /// The knob's Y always lies in the range origin_y - range to origin_y. Larger values give a
    /// smaller Y, so the knob moves up the screen as the value rises.
    /// </summary>
    public class GuiFader : GuiElementBase
    {
        private Image fader;
        private Image fader_highlight;
        private Image relative_fader;
        private Image relative_fader_highlight;
        private Image line;
        private int delta_x;
        private int delta_y;
        /// <summary>
        /// Travel of the knob in pixels, measured upward from origin_y.
        /// </summary>
        protected int range;
        /// <summary>
        /// Screen Y of the knob when the value equals min_value; it is taken from the y passed to
        /// the constructor.
        /// </summary>
        protected int origin_y;
        /// <summary>
        /// Set by a left-button press and cleared by MouseUp. It enables dragging in MouseMove and
        /// selects the highlight image.
        /// </summary>
        private bool locked;
        private float value;
        private float min_value;
        private float max_value;
        private float default_min_value;
        private float default_max_value;
        /// <summary>
        /// Last value pushed to the data. MouseMove takes the difference from it as the increment
        /// added in relative mode.
        /// </summary>
        private float prev_value;
        private int default_fader_zero_point = 73;
        /// <summary>
        /// Pixel height of 0 dB above origin_y in log mode, and where the "0 dB" label is drawn. In
        /// relative mode changed moves it, and otherwise it returns to default_fader_zero_point.
        /// </summary>
        private int fader_zero_point = 73;
        private Font font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel, ((Byte)(0)));
        /// <summary>
        /// Forces "." as the decimal separator for the scale labels, whatever the current culture.
        /// </summary>
        private System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
        private bool log;
        public GuiFaderScaleDrawStyle ScaleStyle;
        private GuiEdit relativeEdit;

        /// <summary>
        /// Set and cleared from outside through BeginSoftLock and EndSoftLock, so updates driven by
        /// a linked edit field are not overwritten by changed.
        /// </summary>
        private bool soft_lock;
        public bool DrawScale;

        /// <summary>
        /// Sets both the default and the current zero point. A later changed call outside relative
        /// mode restores fader_zero_point from the default.
        /// </summary>
        public void SetFaderZeroPoint(int zeropoint)
        {
            default_fader_zero_point = zeropoint;
            fader_zero_point = default_fader_zero_point;
        }

        /// <summary>
        /// Subscribes changed so new data moves the knob, and data_Removed so the entry is dropped
        /// from ConnectedData when it is removed. A null argument is ignored.
        /// </summary>
        public void ConnectData(DataType data)
        {
            if (data != null)
            {
                ConnectedData.Add(data);
                data.NewData += new EventHandler(changed);
                data.Removed += new EventHandler(data_Removed);
            }
        }

        public void ConnectData(List<DataType> dataList)
        {
            if (dataList != null)
            {
                foreach (DataType data in dataList)
                {
                    ConnectedData.Add(data);
                    data.NewData += new EventHandler(changed);
                    data.Removed += new EventHandler(data_Removed);
                }
            }
        }

        void data_Removed(object sender, EventArgs e)
        {
            if (sender is DataType)
            {
                ConnectedData.Remove((DataType)sender);
            }
        }

        /// <summary>
        /// Subscribing changed to status changes makes the knob re-read its data when channel
        /// visibility changes. This matters for entries that are only read when their channel is
        /// visible.
        /// </summary>
        public override void ConnectChannelStatus(ChannelStatus status)
        {
            if (status != null)
            {
                this.status = status;
                this.status.Changed += new EventHandler(changed);
            }
        }

        public void ConnectEditField(GuiEdit relativeEdit)
        {
            this.relativeEdit = relativeEdit;
        }

        /// <summary>
        /// Relative mode builds a symmetric or one-sided scale and parks the knob at 0. Otherwise
        /// the default scale is restored and the gain of each eligible entry is assigned in turn,
        /// so the last one in ConnectedData decides the position.
        /// </summary>
        protected override void changed(object sender, EventArgs e)
        {
            if (!locked && !soft_lock)
            {
                if (getRelativeActive())
                {
                    calculateRelativeRange();
                    max_value = relativePositiveRange;
                    min_value = relativeNegativeRange;
                    // If the positive range rounds to 0, the zero point goes to the top; if the
                    // negative range does, it goes to the bottom. Otherwise it goes to the middle,
                    // for example 50 for range 100.
                    if (System.Math.Round(max_value, 1) == 0)
                    {
                        fader_zero_point = range;
                    }
                    else if (System.Math.Round(min_value, 1) == 0)
                    {
                        fader_zero_point = 0;
                    }
                    else
                    {
                        fader_zero_point = (int)System.Math.Round(range / 2.0);
                    }
                    Value = 0;
                }
                else
                {
                    fader_zero_point = default_fader_zero_point;
                    max_value = default_max_value;
                    min_value = default_min_value;
                    foreach (DataType data in ConnectedData)
                    {
                        // Entries flagged EditOnlyIfChannelActive are read only while their
                        // channel is visible, and only when isNoGroup holds.
                        if (data.EditOnlyIfChannelActive && isNoGroup)
                        {
                            if (status.ChannelVisible(data.Channel))
                            {
                                changeFromData(data);
                            }
                        }
                        else
                        {
                            changeFromData(data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The four type checks are independent ifs. A sender that matches none of them leaves
        /// Value unchanged.
        /// </summary>
        private void changeFromData(DataType sender)
        {
            if (sender is Volume)
            {
                Value = (float)((Volume)sender).Gain;
            }
            if (sender is Filter)
            {
                Value = (float)((Filter)sender).Gain;
            }
            if (sender is Generator)
            {
                Value = (float)((Generator)sender).Gain;
            }
            if (sender is Routing)
            {
                Value = (float)((Routing)sender).Gain;
            }
        }

        /// <summary>
        /// The knob's size comes from the fader image, and the initial position is computed for
        /// value 0. The highlight and relative images are not used for sizing, so they should match
        /// the fader image's size.
        /// </summary>
        public GuiFader(Image fader, Image fader_highlight,
            int range, int x, int y,
            float min, float max, bool log)
        {
            provider.NumberDecimalSeparator = ".";
            this.fader = fader;
            this.fader_highlight = fader_highlight;
            this.range = range;
            this.origin_y = y;
            this.log = log;
            this.line = null;
            dimensions.X = x;
            dimensions.Y = y;
            dimensions.Width = fader.Width;
            dimensions.Height = fader.Height;
            value = 0;
            min_value = min;
            default_min_value = min_value;
            max_value = max;
            default_max_value = max_value;
            setPos();
        }

        /// <summary>
        /// Changing either bound re-runs setPos, so the knob moves while the value stays the same.
        /// </summary>
        public float MaxValue
        {
            get { return max_value; }
            set { max_value = value; setPos(); }
        }
        public float MinValue
        {
            get { return min_value; }
            set { min_value = value; setPos(); }
        }

        public void DrawFaderLine(Image img)
        {
            line = img;
        }

        /// <summary>
        /// The setter also resets prev_value, so the next drag measures its increment from this
        /// value and not from a stale one.
        /// </summary>
        public float Value
        {
            get { return value; }
            set
            {
                this.value = value;
                this.prev_value = value;
                setPos();
            }
        }
        /// <summary>
        /// Only stores the images and the flag. Render uses these images whenever getRelativeActive
        /// is true.
        /// </summary>
        public void EnableRelative(Image relative_fader, Image relative_fader_highlight)
        {
            this.relative_enabled = true;
            this.relative_fader = relative_fader;
            this.relative_fader_highlight = relative_fader_highlight;
        }

        /// <summary>
        /// Converts value to Y and flags a redraw. Linear mode example: min -20, max 10, range 100
        /// and origin_y 200 put value 0 at 200 - 100·(0+20)/30 ≈ 133.
        /// </summary>
        private void setPos()
        {
            if (log)
            {
                // Calculate marker position based on logarithmic calculation

                // Calculate temporary values
                double full_range_a = origin_y - fader_zero_point;
                // Above 0 the slope runs from the zero-point Y up to the top. With origin_y 200,
                // range 100, zero point 73 and max 10, k = (100-127)/10 = -2.7, so value 5 gives Y
                // = 127 - 13.5 ≈ 114.
                double full_range_b = 0;
                if (value > full_range_b)
                {
                    int a = (origin_y - range) - (int)System.Math.Round(full_range_b);
                    double b = (max_value - full_range_b);
                    double k = 0;
                    if (b != 0)
                    {
                        k = (a - full_range_a) / b;
                    }
                    // k is 0 when max_value is 0 or the zero point sits at the top; the knob is
                    // then pinned to the top.
                    if (k != 0)
                    {
                        Y = (int)System.Math.Round((k) * (value - full_range_b) + full_range_a);
                    }
                    else
                    {
                        Y = origin_y - range;
                    }
                }
                else
                {
                    // Below 0 the slope runs from the bottom up to the zero point. With min -60, k
                    // = (127-200)/60, so value -30 gives Y = 200 - 36.5, which rounds to 164.
                    double b = (full_range_b - min_value);
                    double k = 0;
                    if (b != 0)
                    {
                        k = (full_range_a - origin_y) / b;
                    }
                    // A zero slope here means min_value is 0 or the zero point is at the bottom,
                    // so the knob stays at origin_y.
                    if (k != 0)
                    {
                        Y = (int)System.Math.Round((k) * (value - min_value) + origin_y);
                    }
                    else
                    {
                        Y = origin_y;
                    }
                }
            }
            else
            {
                // Calculate marker position
                float i = ((value - max_value) * range) / (min_value - max_value) + (float)(origin_y - range);
                Y = (int)Math.Round(i);
            }
            update = true;
        }

        /// <summary>
        /// The press is caught only if it lands inside the zoomed bounds and Ctrl is not held. The
        /// grab offset is stored in unzoomed coordinates, so the knob does not jump to the cursor.
        /// </summary>
        public override void MouseDown(GuiMouseEventArgs e)
        {
            RectangleF d = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);
            if (e.NotCatched && !ctrlPressed &&
                    d.IntersectsWith(new Rectangle(e.Location, new Size())))
            {
                e.Catched();
                if (e.Button == MouseButtons.Left)
                {
                    locked = true;
                    update = true;
                    delta_x = (int)(e.X / zoom) - dimensions.X;
                    delta_y = (int)(e.Y / zoom) - dimensions.Y;
                    //Beim ersten Click
                    willEdit();
                }
                else if (e.Button == MouseButtons.Right)
                {
                    //beim right Click
                    rightMouseClick(new Point(e.X, e.Y));
                }
            }
        }

        /// <summary>
        /// Only Volume entries are told that an edit is about to start.
        /// </summary>
        private void willEdit()
        {
            foreach (DataType data in ConnectedData)
            {
                if (data is Volume)
                {
                    ((Volume)data).EmitWillEdit();
                }
            }
        }

        /// <summary>
        /// An empty hook that subclasses can override to handle right clicks.
        /// </summary>
        protected virtual void rightMouseClick(Point mouse)
        {
            //Nix
        }


        /// <summary>
        /// Moves the knob to the cursor minus the grab offset and clamps it to the travel. It then
        /// inverts the setPos mapping to get the value and pushes the value, or its change, to the
        /// connected data.
        /// </summary>
        public override void MouseMove(MouseEventArgs e)
        {
            if (locked)
            {
                Int32 prevY = this.Y;
                this.Y = (int)Math.Round((e.Y / zoom) - delta_y);
                if (Y > origin_y)
                {
                    Y = origin_y;
                }
                if (Y < origin_y - range)
                {
                    Y = origin_y - range;
                }

                if (prevY - this.Y != 0)
                {
                    this.update = true;
                }

                if (log)
                {
                    double full_range_a = origin_y - fader_zero_point;
                    double full_range_b = 0;
                    // Y above the zero-point line lies on the positive segment, so the linear step
                    // of setPos above 0 is inverted. In the example there, Y 114 gives
                    // (114-127)/-2.7 ≈ 4.8.
                    if (Y < full_range_a)
                    {
                        int a = (origin_y - range) - (int)System.Math.Round(full_range_b);
                        double b = (max_value - full_range_b);
                        double k = 0;
                        if (b != 0)
                        {
                            k = (a - full_range_a) / b;
                        }
                        if (k != 0)
                        {
                            this.value = (float)((this.Y - full_range_a) / (k) + full_range_b);
                        }
                        else
                        {
                            this.value = max_value;
                        }
                    }
                    else
                    {
                        double b = (full_range_b - min_value);
                        double k = 0;
                        if (b != 0)
                        {
                            k = (full_range_a - origin_y) / b;
                        }
                        if (k != 0)
                        {
                            this.value = (float)((this.Y - origin_y) / (k) + min_value);
                        }
                        else
                        {
                            this.value = min_value;
                        }
                    }

                }
                else
                {
                    // Fraction of the travel above the bottom: Y 150 with origin_y 200 and range
                    // 100 gives 0.5, which is halfway between min_value and max_value.
                    double erg = (float)(origin_y - Y) / (float)range;
                    this.value = (float)((max_value - min_value) * erg + min_value);
                }

                // Capture the increment before updating prev_value. Relative mode adds only this
                // increment to each gain, so entries keep their offsets from one another.
                float delta = this.value - this.prev_value;
                this.prev_value = this.value;

                bool relativeActive = getRelativeActive();

                // The edit field is updated inside its own soft-lock bracket, and EndSoftLock is
                // called after all the gain writes.
                if (relativeActive && relativeEdit != null)
                {
                    relativeEdit.BeginSoftLock();
                    relativeEdit.SetValueFromRelative(this.value);
                }

                foreach (DataType data in ConnectedData)
                {
                    if (data is Volume)
                    {
                        // In relative mode links are disabled around the addition, so the
                        // increment reaches only this Volume.
                        if (relativeActive)
                        {
                            ((Volume)data).DisableLinks();
                            ((Volume)data).Gain += delta;
                            ((Volume)data).EnableLinks();
                        }
                        else if (data.EditOnlyIfChannelActive && isNoGroup)
                        {
                            if (status.GetChannelStatus(((Volume)data).Channel))
                            {
                                ((Volume)data).Gain = this.value;
                            }
                        }
                        else
                        {
                            // In group mode links are switched off while the gain is set and then
                            // switched back on.
                            if (isGroup)
                            {
                                ((Volume)data).DisableLinks();
                            }

                            ((Volume)data).Gain = this.value;

                            if (isGroup)
                            {
                                ((Volume)data).EnableLinks();
                            }
                        }
                    }
                    if (data is Routing)
                    {
                        if (data.EditOnlyIfChannelActive && isNoGroup)
                        {
                            if (status.GetChannelStatus(((Routing)data).Channel))
                            {
                                ((Routing)data).Gain = this.value;
                            }
                        }
                        else
                        {
                            ((Routing)data).Gain = this.value;
                        }
                    }
                    if (data is Filter)
                    {
                        // In the channel-active case the filter is also switched on. Otherwise its
                        // gain is set through SetGain and not through the property.
                        if (data.EditOnlyIfChannelActive && isNoGroup)
                        {
                            if (status.GetChannelStatus(((Filter)data).Channel))
                            {
                                ((Filter)data).Gain = this.value;
                                ((Filter)data).On = true;
                            }
                        }
                        else
                        {
                            ((Filter)data).SetGain(this.value);
                        }
                    }
                    if (data is Generator)
                    {
                        if (data.EditOnlyIfChannelActive && isNoGroup)
                        {
                            if (status.GetChannelStatus(((Generator)data).Channel))
                            {
                                ((Generator)data).Gain = this.value;
                            }
                        }
                        else
                        {
                            ((Generator)data).Gain = this.value;
                        }
                    }
                }

                if (relativeActive && relativeEdit != null)
                {
                    relativeEdit.EndSoftLock();
                }
            }
        }

        /// <summary>
        /// Repositions the knob without writing to any data, and resets prev_value so the next drag
        /// does not re-apply this jump as a delta.
        /// </summary>
        public void SetValueFromRelative(double value)
        {
            this.value = (float)value;
            this.prev_value = this.value;
            this.setPos();
        }

        public void BeginSoftLock()
        {
            this.soft_lock = true;
        }

        public void EndSoftLock()
        {
            this.soft_lock = false;
        }

        /// <summary>
        /// Releasing the button ends the drag, so changed accepts incoming data again.
        /// </summary>
        public override void MouseUp(MouseEventArgs e)
        {
            if (locked)
            {
                locked = false;
                update = true;
            }
        }

        /// <summary>
        /// Draws the optional travel line, the EQ ticks, the knob image and the optional dB labels
        /// in that order, so the knob is drawn over the line and ticks.
        /// </summary>
        public override void Render(Graphics g, ImageAttributes ia)
        {
            base.Render(g, ia);


            Image fader_pic;

            Boolean relativeActive = getRelativeActive();

            if (relativeActive)
            {
                calculateRelativeRange();
                if (locked)
                {
                    fader_pic = relative_fader_highlight;
                }
                else
                {
                    fader_pic = relative_fader;
                }
            }
            else
            {
                if (locked)
                {
                    fader_pic = fader_highlight;
                }
                else
                {
                    fader_pic = fader;
                }
            }

            if (line != null)
            {
                // The line image is used as three strips: rows 0 to 4 are the top cap, row 5 is
                // stretched one pixel at a time along the travel, and rows 6 to 10 are the bottom
                // cap.
                g.DrawImage(line, new Rectangle(X + 5, origin_y - range + Height / 2 - 8, 9, 5), 0, 0, 9, 5, GraphicsUnit.Pixel, ia);
                for (int i = -3; i <= range - 2; i++)
                {
                    g.DrawImage(line, new Rectangle(X + 5, origin_y + Height / 2 - 5 - i, 9, 1), 0, 5, 9, 1, GraphicsUnit.Pixel, ia);
                }
                g.DrawImage(line, new Rectangle(X + 5, origin_y + Height / 2 - 2, 9, 5), 0, 6, 9, 5, GraphicsUnit.Pixel, ia);

            }

            if (ScaleStyle == GuiFaderScaleDrawStyle.EQ)
            {
                int offset_y = origin_y - range + Height / 2 - 1;
                int offset_x = X - 5;

                Pen pen = new Pen(System.Drawing.Color.FromArgb(100, CalderixColors.TextWindow));
                // Three long ticks on both sides of the knob, at the top, middle and bottom of the
                // travel, spaced range/2 apart with integer division.
                for (int i = 0; i < 3; i++)
                {
                    g.DrawLine(pen, offset_x - 1, offset_y, offset_x + 5, offset_y);
                    g.DrawLine(pen, offset_x + 19, offset_y, offset_x + 25, offset_y);
                    offset_y += range / 2;
                }
                offset_y = origin_y - range + Height / 2 - 1;
                // Seven short ticks at the eighths. The fourth one is skipped because it falls on
                // the middle long tick, or near it when range is not a multiple of 8.
                for (int i = 0; i < 7; i++)
                {
                    offset_y += range / 8;
                    if (i != 3)
                    {
                        g.DrawLine(pen, offset_x + 2, offset_y, offset_x + 5, offset_y);
                        g.DrawLine(pen, offset_x + 19, offset_y, offset_x + 22, offset_y);
                    }
                }
                pen.Dispose();


            }

            ImageAttributes old_ = ia;
            // Outside relative mode, when differentData reports true, the knob is drawn with gamma
            // 0.4 through a temporary ImageAttributes. It is disposed at the end of Render, and
            // the caller's instance is left alone.
            if (!relativeActive && differentData())
            {
                ia = new ImageAttributes();
                ia.SetGamma(0.4f);
            }

            g.DrawImage(fader_pic, this.dimensions, 0, 0, this.dimensions.Width,
                this.dimensions.Height, GraphicsUnit.Pixel, ia);

            Color color = CalderixColors.TextWindow;

            if (DrawScale)
            {
                SolidBrush brush = new SolidBrush(color);
                String plus = " ";
                // The maximum label gets "+" only when it rounds above 0; otherwise a space keeps
                // the text aligned.
                if (System.Math.Round(max_value, 1) > 0)
                {
                    plus = "+";
                }

                g.DrawString(plus + System.Math.Round(max_value, 1).ToString("0.0", provider) + " dB",
                    font, brush,
                    this.X + 20, this.origin_y - range + Height / 2 - 7);

                // The 0 dB label is skipped when the zero point is at the bottom or top, where it
                // would overlap the min or max label.
                if (fader_zero_point != 0 && fader_zero_point != range)
                {
                    g.DrawString("   0 dB", font, brush,
                        this.X + 20, this.origin_y - fader_zero_point + Height / 2 - 7);
                }

                g.DrawString(System.Math.Round(min_value, 1).ToString("0.0", provider) + " dB",
                        font, brush,
                        this.X + 20, this.origin_y + Height / 2 - 7);
                brush.Dispose();
            }

            // Dispose only the gamma-adjusted attributes created above, never the ones passed in.
            if (ia != old_) ia.Dispose();
            ia = old_;
        }
    }
}
