/*
 * Implements a rotary knob that maps a rotation between 0 and 265 degrees to a value on a linear,
 * logarithmic or two-segment scale. Incoming data flows from NewData or status Changed events
 * through changed and changeFromData into Value, whose setter calls setPos to turn the value back
 * into an angle. A drag runs the other way: MouseDown sets locked and records the start point,
 * MouseMove turns the pointer offset into an angle and a value and writes the value into eligible
 * connected data, and MouseUp commits the angle. While locked, incoming data is ignored.
 */
namespace Calderix.GUI {
    using System;
    using System.Collections.Generic;

    using Calderix.Communication.Types;

    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;



    public sealed class GuiAdjust : GuiElementBase {
        /// <summary>
        /// Selects the field used for Dynamic (Limit, Compress, Ratio) and DynamicTime (Attack,
        /// Release) data, while other data types ignore it. SetType sets it from text.
        /// </summary>
        public GuiEditType editType;

        /// <summary>
        /// True between a MouseDown on the knob and the next MouseUp. It blocks changed and keeps
        /// setPos from overwriting angle.
        /// </summary>
        bool locked = false;
        /// <summary>
        /// angle is the committed rotation in degrees. currentAngle is what is drawn, and it
        /// differs from angle only during a drag.
        /// </summary>
        float angle = 0;
        float value = 0;
        float min_value = 0;
        float max_value = 0;
        
        float currentAngle = 0;
        /// <summary>
        /// Pointer position at MouseDown divided by zoom, so drag distances are measured in
        /// unzoomed pixels.
        /// </summary>
        int delta_x = 0;
        int delta_y = 0;

        Image img;
        Image overlay;


        private const int minAngle = 0;
        /// <summary>
        /// Full rotation range of the knob in degrees, and every scale maps its value range onto
        /// 0..maxAngle.
        /// </summary>
        private const int maxAngle = 265;

        GuiAdjustScale scaleType = GuiAdjustScale.Lin;

        /// <summary>
        /// Unrecognised strings, including other letter cases, map to Unknown. Under Unknown, reads
        /// and writes leave the Dynamic and DynamicTime fields untouched.
        /// </summary>
        public void SetType(string type) {
            switch (type) {
                case "Gain":
                    editType = GuiEditType.Gain;
                    break;
                case "Q":
                    editType = GuiEditType.Q;
                    break;
                case "Freq":
                    editType = GuiEditType.Freq;
                    break;
                case "PrecisionTime":
                    editType = GuiEditType.PrecisionTime;
                    break;
                case "Distance":
                    editType = GuiEditType.Distance;
                    break;
                case "Limit":
                    editType = GuiEditType.Limit;
                    break;
                case "Compress":
                    editType = GuiEditType.Compress;
                    break;
                case "Ratio":
                    editType = GuiEditType.Ratio;
                    break;
                case "Attack":
                    editType = GuiEditType.Attack;
                    break;
                case "Release":
                    editType = GuiEditType.Release;
                    break;
                case "Time":
                    editType = GuiEditType.Time;
                    break;
                default:
                    editType = GuiEditType.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Angle in degrees at which the Scaled scale reaches -12, the point where its two linear
        /// segments meet.
        /// </summary>
        double zero_point = 135;


        /// <summary>
        /// The knob starts at angle 0 and setPos is not run here, so it shows the bottom of its
        /// travel until a value arrives. Its size comes from img.
        /// </summary>
        public GuiAdjust(Image img, Image overlay, int x, int y, float min, float max, GuiAdjustScale scaleType) {
            this.img = img;
            this.overlay = overlay;
            
            this.scaleType = scaleType;
            
            this.min_value = min;
            this.max_value = max;

            this.angle = 0;
            this.currentAngle = angle;
            
            dimensions.Width = img.Width;
            dimensions.Height = img.Height;
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// When a SystemDelay is connected, max_value becomes the smallest MaxDelay among it and
        /// each SystemDelay already connected. For example, an existing limit of 500 and a new one
        /// of 300 give 300. The field is assigned directly, so the angle is not recomputed until
        /// the next Value change.
        /// </summary>
        public void ConnectData(DataType data) {
            if (data != null) {
                lock (ConnectedData) {
                    if (data is SystemDelay) {
                        float maxdelay = (float)((SystemDelay)data).MaxDelay;

                        foreach (DataType elem in this.ConnectedData) {
                            SystemDelay s = elem as SystemDelay;
                            if (s != null) {
                                if (s.MaxDelay < maxdelay) {
                                    maxdelay = (float)s.MaxDelay;
                                }
                            }
                        }

                        max_value = maxdelay;
                    }

                    this.ConnectedData.Add(data);
                }

                data.NewData += new EventHandler(this.changed);
            }
        }

        /// <summary>
        /// Unlike the single-item overload, this one neither locks the list nor adjusts max_value
        /// for SystemDelay data.
        /// </summary>
        public void ConnectData(List<DataType> dataList) {
            if (dataList != null) {
                foreach (DataType data in dataList) {
                    this.ConnectedData.Add(data);
                    data.NewData += new EventHandler(this.changed);
                }
            }
        }

        /// <summary>
        /// Status changes feed the same changed handler as data, because channel visibility decides
        /// which items are read.
        /// </summary>
        public override void ConnectChannelStatus(ChannelStatus status) {
            if (status != null) {
                this.status = status;
                this.status.Changed += new EventHandler(this.changed);
            }
        }

        /// <summary>
        /// Re-reads the connected items in list order, and each matching item overwrites Value, so
        /// the last one wins. When an item edits only on an active channel and isNoGroup is true,
        /// it is read only if its channel is visible.
        /// </summary>
        protected override void changed(object sender, EventArgs e) {
            if (!locked) {
                foreach (DataType data in this.ConnectedData) {
                    if (data.EditOnlyIfChannelActive && this.isNoGroup) {
                        if (status.ChannelVisible(data.Channel)) {
                            changeFromData(data);
                        }
                    } else {
                        changeFromData(data);
                    }
                }
            }
        }

        /// <summary>
        /// Each type check is independent, so an object matching several checks is read for each
        /// one in turn and the later match wins. update is set even when nothing matched.
        /// </summary>
        private void changeFromData(DataType sender) {
            if (sender as Volume != null) {
                Value = (float)((Volume)sender).Gain;
            }

            if (sender as Xover != null) {
                Value = ((Xover)sender).Frequency;
            }

            if (sender as SystemDelay != null) {
                Value = (float)((SystemDelay)sender).Delay;
            }

            if (sender as Dynamic != null) {
                if (editType == GuiEditType.Limit) {
                    Value = (float)((Dynamic)sender).Limit;
                }

                if (editType == GuiEditType.Compress) {
                    Value = (float)((Dynamic)sender).Compress;
                }

                if (editType == GuiEditType.Ratio) {
                    Value = (float)((Dynamic)sender).Ratio;
                }
            }

            if (sender as DynamicTime != null) {
                if (editType == GuiEditType.Attack) {
                    Value = (float)((DynamicTime)sender).Attack;
                }
                if (editType == GuiEditType.Release) {
                    Value = (float)((DynamicTime)sender).Release;
                }
            }

            if (sender as DynamicGain != null) {
                Value = (float)((DynamicGain)sender).Gain;
            }

            if (sender as Gate != null) {
                Value = (float)((Gate)sender).Threshold;
            }

            if (sender as GateTime != null) {
                Value = ((GateTime)sender).Release;
            }

            if (sender as Generator != null) {
                Value = ((Generator)sender).Freq;
            }

            if (sender as XperienceSubLevel != null) {
                Value = (float)((XperienceSubLevel)sender).SubLevel;
            }

            update = true;
        }

        /// <summary>
        /// Changing either bound runs setPos, so the drawn angle is recomputed against the new
        /// range.
        /// </summary>
        public float MaxValue {
            get {
                return max_value;
            }
            set {
                max_value = value;
                setPos();
            }
        }

        public float MinValue {
            get {
                return min_value;
            }
            set {
                min_value = value;
                setPos();
            }
        }

        /// <summary>
        /// Setting Value from code or from data only repositions the knob. Only MouseMove writes
        /// values into connected data.
        /// </summary>
        public float Value {
            get {
                return value;
            }
            set {
                this.value = value;
                setPos();
            }
        }

        /// <summary>
        /// Only starts a drag. Nothing is written to connected data until the pointer moves.
        /// </summary>
        public override void MouseDown(GuiMouseEventArgs e) {
            RectangleF rect = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);
            if (e.NotCatched) {
                if (rect.IntersectsWith(new Rectangle(e.Location.X, e.Location.Y, 0, 0))) {
                    locked = true;

                    delta_x = (int)(e.X / zoom);
                    delta_y = (int)(e.Y / zoom);
                    this.currentAngle = angle;
                    e.Catched();
                }
            }
        }

        public override void MouseMove(MouseEventArgs e) {
            if (locked) {
                // Rightward and upward motion both turn the knob clockwise, one degree per
                // unzoomed pixel: the new angle is the committed angle plus the horizontal offset
                // minus the vertical offset. For example, moving 10 pixels right and 5 up from
                // angle 100 gives 115. The result is then clamped to 0..265.
                currentAngle = angle + ((int)(e.X / zoom) - delta_x) - ((int)(e.Y / zoom) - delta_y);

                if (currentAngle < minAngle) {
                    currentAngle = minAngle;
                }
                if (currentAngle > maxAngle) {
                    currentAngle = maxAngle;
                }

                if (scaleType == GuiAdjustScale.Log) {
                    // Logarithmic scale: angle 0 gives 10^0 + 9 = 10, and angle 265 gives 10^4.31
                    // + 9, roughly 20426. min_value and max_value are not used here.
                    value = (float)Math.Pow(10, 4.31 * (currentAngle / maxAngle)) + 9;
                } else if (scaleType == GuiAdjustScale.Scaled) {
                    // Two straight segments meet at angle 135 with value -12: angles 0..135 span
                    // min_value..-12, and 135..265 span -12..max_value. With min -60 and max 12,
                    // k1 = 130 / 24, so angle 200 gives 0, and k2 = 135 / 48, so angle 67.5 gives
                    // -36. A zero denominator pins the value to that segment's outer end.
                    double zero = zero_point;
                    double zero_val = -12;


                    if (currentAngle > zero) {
                        int max_range = maxAngle;

                        double k1 = 0;

                        if (max_value - zero_val != 0) {
                            k1 = (max_range - zero) / (max_value - zero_val);
                        }

                        if (k1 != 0) {
                            value = (float)(((currentAngle - zero) / k1) + zero_val);
                        } else {
                            value = max_value;
                        }
                    } else {
                        double k2 = 0;

                        if (zero_val - min_value != 0) {
                            k2 = zero / (zero_val - min_value);
                        }

                        if (k2 != 0) {
                            value = (float)((currentAngle / k2) + min_value);
                        } else {
                            value = min_value;
                        }
                    }

                } else {
                    // Linear scale: with min 0 and max 100, an angle of 132.5 gives 50.
                    value = (max_value - min_value) * (currentAngle / maxAngle) + min_value;
                }

                // The value is applied to connected data on every move, not only on release.
                update = true;

                foreach (DataType data in this.ConnectedData) {
                    bool change = false;

                    // Items that edit only when their channel is active are written only if the
                    // status reports that channel on. All other items are always written.
                    if (data.EditOnlyIfChannelActive) {
                        if (status.GetChannelStatus(data.Channel)) {
                            change = true;
                        }
                    } else {
                        change = true;
                    }

                    if (change) {
                        // Volume, Xover, SystemDelay, Dynamic and Gate items are also switched on
                        // when written. Integer fields (Xover frequency, GateTime release,
                        // Generator frequency) receive the value rounded to the nearest whole
                        // number.
                        if (data as Volume != null) {
                            ((Volume)data).Gain = value;
                            ((Volume)data).On = true;
                        }

                        if (data as Xover != null) {
                            ((Xover)data).Frequency = (int)Math.Round(value);
                            ((Xover)data).On = true;
                        }

                        if (data as SystemDelay != null) {
                            ((SystemDelay)data).Delay = value;
                            ((SystemDelay)data).On = true;
                        }

                        // Dynamic is switched on even when editType names none of its fields, in
                        // which case no field changes.
                        if (data as Dynamic != null) {
                            switch (editType) {
                                case GuiEditType.Limit:
                                    ((Dynamic)data).Limit = value;
                                    break;
                                case GuiEditType.Compress:
                                    ((Dynamic)data).Compress = value;
                                    break;
                                case GuiEditType.Ratio:
                                    ((Dynamic)data).Ratio = value;
                                    break;
                            }
                            ((Dynamic)data).On = true;
                        }
                        if (data as DynamicTime != null) {
                            switch (this.editType) {
                                case GuiEditType.Attack:
                                    ((DynamicTime)data).Attack = value;
                                    break;
                                case GuiEditType.Release:
                                    ((DynamicTime)data).Release = value;
                                    break;
                            }

                        }
                        if (data as DynamicGain != null) {
                            ((DynamicGain)data).Gain = value;
                        }
                        if (data as Gate != null) {
                            ((Gate)data).Threshold = value;
                            ((Gate)data).On = true;
                        }
                        if (data as GateTime != null) {
                            ((GateTime)data).Release = (int)Math.Round(value);
                        }
                        if (data as Generator != null) {
                            ((Generator)data).Freq = (int)Math.Round(value);
                        }
                        if (data as XperienceSubLevel != null) {
                            ((XperienceSubLevel)data).SubLevel = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Commits the dragged angle so the next drag starts from it. The value was already written
        /// during MouseMove.
        /// </summary>
        public override void MouseUp(MouseEventArgs e) {
            if (locked) {
                locked = false;
                angle = currentAngle;
            }
        }

        /// <summary>
        /// Reverses the MouseMove mapping by turning value into currentAngle, and also into angle
        /// when no drag is in progress. update is set only when one of the two angles actually
        /// changes.
        /// </summary>
        private void setPos() {
            float lastangle = angle;
            float lastcurangle = currentAngle;

            if (scaleType == GuiAdjustScale.Log) {
                // Divides by the 4.31 that MouseMove multiplies by. Values of 9 or less produce a
                // NaN or negative log.
                currentAngle = (float)Math.Round(maxAngle * (Math.Log10(value - 9) / 4.31));
            } else if (scaleType == GuiAdjustScale.Scaled) {
                double zero = zero_point;
                double zero_val = -12;

                // Mirrors the Scaled branch of MouseMove. With min -60 and max 12, a value of 0
                // gives round(130 / 24 * 12 + 135) = 200, and -36 gives round(135 / 48 * 24) =
                // round(67.5) = 68, since Math.Round rounds halves to even.
                if (value > zero_val) {
                    int max_range = maxAngle;

                    double k1 = 0;
                    if (max_value - zero_val != 0) {
                        k1 = (max_range - zero) / (max_value - zero_val);
                    }

                    if (k1 != 0) {
                        currentAngle = (int)Math.Round((k1 * (value - zero_val)) + zero);
                    } else {
                        currentAngle = max_range;
                    }
                } else {
                    double k2 = 0;
                    if (zero_val - min_value != 0) {
                        k2 = zero / (zero_val - min_value);
                    }

                    if (k2 != 0) {
                        currentAngle = (int)Math.Round((k2 * (value - min_value)) + 0);
                    } else {
                        currentAngle = 0;
                    }
                }

            } else {
                // The value is clamped to MinValue..MaxValue. Equal MinValue and MaxValue divide by
                // zero.
                float val = value;
                if (val > max_value) {
                    val = max_value;
                }
                if (val < min_value) {
                    val = min_value;
                }
                currentAngle = (float)Math.Round((val - min_value) * maxAngle / (max_value - min_value));
            }

            // During a drag, angle keeps the drag's start angle because MouseMove computes from
            // it.
            if (!locked) {
                angle = currentAngle;
            }

            if (angle != lastangle || currentAngle != lastcurangle) {
                update = true;
            }
        }


        /// <summary>
        /// Rotates the knob image by currentAngle about the element centre by translating to the
        /// centre, rotating and translating back. The saved graphics state is restored before the
        /// overlay is drawn, so the overlay is not rotated.
        /// </summary>
        public override void Render(Graphics g, ImageAttributes ia) {
            base.Render(g, ia);
            GraphicsState gs = g.Save();

            int x = this.X + (this.Width / 2);
            int y = this.Y + (this.Height / 2);

            g.TranslateTransform(x, y);
            ImageAttributes niceia = ia;

            // When differentData reports true for editType, the knob is drawn with attributes of
            // its own: in high contrast, Matrix33 scales alpha to 0.3, and otherwise a gamma of
            // 0.5 is applied. These attributes are disposed after drawing, and the caller's
            // attributes are used again for the overlay.
            if (differentData(editType)) {
                ia = new ImageAttributes();

                if (CalderixColors.HighContrast) {
                    ColorMatrix cm = new ColorMatrix();
                    cm.Matrix33 = 0.3f;
                    cm.Matrix30 = 0.2f;

                    ia.SetColorMatrix(cm);
                } else {
                    ia.SetGamma(0.5f);
                }
            }

            g.RotateTransform(currentAngle);
            g.TranslateTransform(-x, -y);

            g.DrawImage(img, this.dimensions, 0, 0, dimensions.Width, dimensions.Height, GraphicsUnit.Pixel, ia);
            g.Restore(gs);

            if (ia != niceia) {
                ia.Dispose();
            }
            ia = niceia;
            // Places the overlay 3 pixels up and left of the element, at the overlay's own size.
            g.DrawImage(overlay, new Rectangle(this.X - 3, this.Y - 3, overlay.Width, overlay.Height), 0, 0, overlay.Width, overlay.Height, GraphicsUnit.Pixel, ia);
        }
    }
}
