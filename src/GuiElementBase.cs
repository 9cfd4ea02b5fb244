/*
 * Base for elements drawn on a Windows Forms host. It keeps each element's rectangle, zoom,
 * visibility and redraw flag, and offers virtual render, mouse, key and focus hooks for
 * subclasses. An element holds a list of connected DataType items; ResetConnectedData detaches
 * their NewData events from changed, and InitFromConnectedData forces changed to run once. For
 * grouped elements, the differentData helpers compare every pair of connected items on active
 * channels, judged by an optional ChannelStatus, to tell whether the grouped values disagree.
 * drawBorder outlines the opaque area of a bitmap.
 */
using System;
using System.Collections.Generic;
using Calderix.Communication.Types;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Calderix.GUI
{
    public abstract class GuiElementBase
    {
        public enum GuiButtonType
        {
            Default,
            VolumeUp,
            VolumeDown,

        }

        public enum GuiTextType
        {
            Default,
            InputContact,
            Volume,
            Voltage,
            Temperature,

        }

        /// <summary>
        /// Phantom, Plus12dB and Plus24dBMic pick which Volume flag differentDataOnOff compares;
        /// any other value compares the On flag.
        /// </summary>
        public enum GuiToggleType
        {
            Default,
            Mute,
            Inv,
            Noise,
            Sine,
            Light,
            Sign,
            EqualizerMasterSwitch,
            WindowFunction,
            Link2ChEqualizer,
            Link2ChDynamic,
            Link2ChDelay,
            Link2ChXover,
            Link2ChGenerator,
            Preset,
            GeneratorSwitch,
            Phantom,
            Plus24dBMic,
            Plus12dB
        }

        /// <summary>
        /// differentData(GuiEditType) uses Gain, Freq and Q for filters, Limit, Compress and Ratio
        /// for dynamics, and Attack and Release for dynamic times; other item types ignore the
        /// value.
        /// </summary>
        public enum GuiEditType
        {
            Unknown,
            Gain,
            Q,
            Freq,
            PrecisionTime,
            Distance,
            Limit,
            Compress,
            Ratio,
            Attack,
            Release,
            Time

        }

        /// <summary>
        /// Read only by drawBorder; false by default, so no outline is drawn until a caller sets
        /// it.
        /// </summary>
        public bool DrawBorder;

        /// <summary>
        /// Uses equality, so it is true only when Control is the sole modifier held; Ctrl+Shift
        /// gives false.
        /// </summary>
        protected bool ctrlPressed
        {
            get
            {
                return Control.ModifierKeys == Keys.Control;
            }
        }

        /// <summary>
        /// Set whenever Visible is assigned and cleared by the base Render, so Update reports
        /// whether a redraw is pending.
        /// </summary>
        protected bool update = true;
        public virtual bool Update
        {
            get
            {
                return update;
            }
        }

        /// <summary>
        /// baseImage must be a Bitmap, or the cast throws. The middle row is scanned from each
        /// side, and the middle column from top and bottom, for the first pixel with alpha above
        /// 230. The hits, offset by baseRect, form the outline. Example: a 100-pixel-wide image
        /// opaque from column 5 to 94 gives X = baseRect.X + 5 and Width = 89, and DrawRectangle
        /// then spans columns 5 to 94.
        /// </summary>
        protected void drawBorder(Graphics g, Image baseImage, Rectangle baseRect)
        {
            if (!DrawBorder)
                return;

            // get size for border;
            Bitmap bmp = (Bitmap)baseImage;
            Rectangle borderRectangle = new Rectangle();

            // detect left and right border
            int y = bmp.Height / 2;
            int left = 0;

            for (; left < bmp.Width; ++left)
            {
                if (bmp.GetPixel(left, y).A > 230)
                {
                    borderRectangle.X = baseRect.X + left;
                    break;
                }
            }

            // Stops before column 0, so an opaque pixel only at column 0 leaves Width at 0.
            for (int x = bmp.Width - 1; x > 0; --x)
            {
                if (bmp.GetPixel(x, y).A > 230)
                {
                    borderRectangle.Width = x - left;
                    break;
                }
            }

            // Uses the middle column, so when that column has no opaque pixel, Y and Height stay
            // at 0.
            int xx = bmp.Width / 2;
            int top = 0;

            for (; top < bmp.Height; ++top)
            {
                if (bmp.GetPixel(xx, top).A > 230)
                {
                    borderRectangle.Y = baseRect.Y + top;
                    break;
                }
            }

            for (int yy = bmp.Height - 1; yy > 0; --yy)
            {
                if (bmp.GetPixel(xx, yy).A > 230)
                {
                    borderRectangle.Height = yy - top;
                    break;
                }
            }

            // The border colour is the pixel at the detected top-left corner, darkened to 80% per
            // channel. For example, R=200 becomes 160. Without an opaque pixel the last row or
            // column stands in for the corner.
            Color imageColor = bmp.GetPixel(Math.Min(left, bmp.Width - 1), Math.Min(top, bmp.Height - 1));

            // reduce colors
            float c = 0.8f;
            float r = imageColor.R * c;
            float gr = imageColor.G * c;
            float b = imageColor.B * c;

            // The float channels are truncated when cast to int, and the pen is disposed once the
            // rectangle is drawn.
            using (Pen borderPen = new Pen(Color.FromArgb(255, (int)r, (int)gr, (int)b)))
                g.DrawRectangle(borderPen, borderRectangle);
        }

        /// <summary>
        /// Places the outline using the element's own rectangle.
        /// </summary>
        protected void drawBorder(Graphics g, Image baseImage)
        {
            drawBorder(g, baseImage, dimensions);
        }

        /// <summary>
        /// Defaults to zoom 1, an empty rectangle at the origin, id 0, an empty name, no group and
        /// no border.
        /// </summary>
        public GuiElementBase()
        {
            zoom = 1f;
            dimensions = new Rectangle(0, 0, 0, 0);
            id = 0;
            name = "";
            isGroupFlag = false;
            DrawBorder = false;
        }

        protected bool Active;
        /// <summary>
        /// Stays null unless a subclass stores it, since the base ConnectChannelStatus ignores its
        /// argument. While it is null, differentData and differentDataOnOff treat every channel as
        /// active.
        /// </summary>
        protected ChannelStatus status;

        /// <summary>
        /// The items this element shows; the list object also serves as the lock in
        /// ResetConnectedData.
        /// </summary>
        protected List<DataType> ConnectedData = new List<DataType>();

        protected bool visible = true;
        /// <summary>
        /// A new EventHandler for the same instance method compares equal to the subscribed
        /// delegate, so each removal matches the earlier subscription before the list is emptied.
        /// </summary>
        public virtual void ResetConnectedData()
        {
            lock (ConnectedData)
            {
                foreach (DataType d in ConnectedData)
                {
                    d.NewData -= new EventHandler(changed);
                }

                ConnectedData.Clear();
            }
        }

        public virtual void ResetToDefault()
        {
        }

        protected virtual void changed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Passes this element as sender so a subclass can refresh from current values without
        /// waiting for a NewData event.
        /// </summary>
        public void InitFromConnectedData()
        {
            changed(this, new EventArgs());
        }

        /// <summary>
        /// Both are set by calculateRelativeRange.
        /// </summary>
        protected float relativePositiveRange;
        protected float relativeNegativeRange;

        /// <summary>
        /// Finds the smallest distance from any connected Volume gain up to +12 and down to -80,
        /// starting from the full span of 92. Example: gains -10 and 0 give a positive range of 12
        /// (from 0) and a negative range of -70 (from -10). With no Volume items, both stay at +92,
        /// including the negative one.
        /// </summary>
        protected void calculateRelativeRange()
        {
            double range1 = Math.Abs(12) + Math.Abs(-80);
            double range2 = Math.Abs(12) + Math.Abs(-80);

            foreach (DataType d in ConnectedData)
            {
                if (d is Volume)
                {
                    Volume v = (Volume)d;
                    if (Math.Abs(12 - v.Gain) < Math.Abs(range1))
                        range1 = 12 - v.Gain;

                    if (Math.Abs(-80 - v.Gain) < Math.Abs(range2))
                        range2 = -80 - v.Gain;
                }
            }

            this.relativePositiveRange = (float)range1;
            this.relativeNegativeRange = (float)range2;
        }

        /// <summary>
        /// True until X or Y is assigned; Width and Height leave it unchanged.
        /// </summary>
        public bool NoPos = true;
        public virtual bool Visible { get { return visible; } set { visible = value; update = true; } }
        protected bool isNoGroup { get { return !isGroupFlag; } }
        protected bool isGroup { get { return isGroupFlag; } }
        /// <summary>
        /// Set by SetIsGroup and never cleared; isGroup and isNoGroup both read it.
        /// </summary>
        private bool isGroupFlag;
        public void SetIsGroup()
        {
            isGroupFlag = true;
        }

        /// <summary>
        /// Does nothing here, so status keeps its value unless an override stores the argument.
        /// </summary>
        public virtual void ConnectChannelStatus(ChannelStatus status)
        {
        }

        /// <summary>
        /// Overrides that skip this base call leave Update true.
        /// </summary>
        public virtual void Render(Graphics g, ImageAttributes ia)
        {
            update = false;
        }

        protected string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        protected int id;
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Stored by SetOffset; this class does not read them itself.
        /// </summary>
        protected int offset_x;
        protected int offset_y;
        public void SetOffset(int x, int y)
        {
            offset_x = x;
            offset_y = y;
        }

        protected int view_x;
        protected int view_y;

        /// <summary>
        /// Virtual, so overrides can replace this plain storing of the view origin.
        /// </summary>
        public virtual void SetView(int x, int y)
        {
            view_x = x;
            view_y = y;
        }

        public virtual void MouseDown(GuiMouseEventArgs e)
        {

        }

        public virtual void MouseUp(MouseEventArgs e)
        {

        }

        public virtual void MouseMove(MouseEventArgs e)
        {

        }

        public virtual void MouseWheel(MouseEventArgs e)
        {

        }

        public virtual void KeyDown(KeyEventArgs e)
        {

        }

        public virtual void KeyUp(KeyEventArgs e)
        {

        }

        protected GuiElementBase parent;
        public GuiElementBase Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        protected Control host;
        public virtual Control Host
        {
            get { return host; }
            set { host = value; }
        }

        /// <summary>
        /// Assigning X or Y marks the element as positioned by clearing NoPos.
        /// </summary>
        public virtual int X
        {
            get { return this.dimensions.X; }
            set
            {
                this.dimensions.X = value;
                NoPos = false;
            }
        }

        public virtual int Y
        {
            get { return this.dimensions.Y; }
            set
            {
                this.dimensions.Y = value;
                NoPos = false;
            }
        }

        public int Width
        {
            get { return this.dimensions.Width; }
            set { this.dimensions.Width = value; }
        }

        public int Height
        {
            get { return this.dimensions.Height; }
            set { this.dimensions.Height = value; }
        }

        /// <summary>
        /// Returns a copy of the Rectangle struct, so changing the result does not move the
        /// element; X, Y, Width and Height change the stored value.
        /// </summary>
        public Rectangle Dimensions
        {
            get { return this.dimensions; }
        }

        protected Rectangle dimensions;

        protected float zoom;
        /// <summary>
        /// The base class only records the factor.
        /// </summary>
        public virtual void Zoom(float zoom)
        {
            this.zoom = zoom;
        }

        public virtual void FocusLost()
        {
        }

        protected bool relative_enabled = false;
        /// <summary>
        /// Relative editing applies only when enabled, when the element is a group, and when the
        /// grouped values differ.
        /// </summary>
        protected bool getRelativeActive()
        {
            return (relative_enabled && isGroup && differentData());
        }

        /// <summary>
        /// Compares every ordered pair of connected items, each item with itself included. A pair
        /// counts only if both channels are active, or always when status is null. Only same-type
        /// Filter, Routing or Volume pairs are compared, and only by gain.
        /// </summary>
        protected bool differentData()
        {
            bool retval = false;

            foreach (DataType d1 in ConnectedData)
            {
                foreach (DataType d2 in ConnectedData)
                {
                    // Marks the pair as eligible: true when both channels are active or no status
                    // is set.
                    bool different = false;

                    // handle channel status
                    if (this.status != null)
                    {
                        if (this.status.GetChannelStatus(d1.Channel) && this.status.GetChannelStatus(d2.Channel))
                            different = true;
                    }
                    else
                        different = true;

                    if (different)
                    {
                        if (d1 is Filter && d2 is Filter)
                            if (((Filter)d2).Gain != ((Filter)d1).Gain)
                                retval = true;

                        if (d1 is Routing && d2 is Routing)
                            if (((Routing)d2).Gain != ((Routing)d1).Gain)
                                retval = true;

                        // Volume gains are rounded to one decimal first, so -3.04 and -2.96 both
                        // become -3.0 and count as equal.
                        if (d1 is Volume && d2 is Volume)
                            if (Math.Round(((Volume)d2).Gain, 1) != Math.Round(((Volume)d1).Gain, 1))
                                retval = true;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Uses the same pairing rule as differentData, but compares on/off flags of Filter,
        /// Routing, Volume, Gate, Dynamic, Xover, SystemDelay and GeneratorSwitch pairs; type
        /// matters only for Volume pairs.
        /// </summary>
        protected bool differentDataOnOff(GuiToggleType type)
        {
            bool retval = false;

            foreach (DataType d1 in ConnectedData)
            {
                foreach (DataType d2 in ConnectedData)
                {
                    bool different = false;

                    // handle channel status
                    if (this.status != null)
                    {
                        if (this.status.GetChannelStatus(d1.Channel) && this.status.GetChannelStatus(d2.Channel))
                            different = true;
                    }
                    else
                        different = true;

                    if (different)
                    {
                        if (d1 is Filter && d2 is Filter)
                            if (((Filter)d2).On != ((Filter)d1).On)
                                retval = true;

                        if (d1 is Routing && d2 is Routing)
                            if (((Routing)d2).On != ((Routing)d1).On)
                                retval = true;

                        if (d1 is Volume && d2 is Volume)
                        {
                            // Example: with type Phantom, two volumes whose Phantom flags differ
                            // count as different even when their On flags match.
                            switch (type)
                            {
                                case GuiToggleType.Phantom:
                                    if (((Volume)d2).Phantom != ((Volume)d1).Phantom)
                                        retval = true;
                                    break;
                                case GuiToggleType.Plus12dB:
                                    if (((Volume)d2).Plus12dB != ((Volume)d1).Plus12dB)
                                        retval = true;
                                    break;
                                case GuiToggleType.Plus24dBMic:
                                    if (((Volume)d2).Plus24dBMic != ((Volume)d1).Plus24dBMic)
                                        retval = true;
                                    break;
                                default:
                                    if (((Volume)d2).On != ((Volume)d1).On)
                                        retval = true;
                                    break;
                            }
                        }


                        if (d1 is Gate && d2 is Gate)
                            if (((Gate)d2).On != ((Gate)d1).On)
                                retval = true;

                        if (d1 is Dynamic && d2 is Dynamic)
                            if (((Dynamic)d2).On != ((Dynamic)d1).On)
                                retval = true;

                        if (d1 is Xover && d2 is Xover)
                            if (((Xover)d2).On != ((Xover)d1).On)
                                retval = true;

                        if (d1 is SystemDelay && d2 is SystemDelay)
                            if (((SystemDelay)d2).On != ((SystemDelay)d1).On)
                                retval = true;

                        if (d1 is GeneratorSwitch && d2 is GeneratorSwitch)
                            if (((GeneratorSwitch)d2).On != ((GeneratorSwitch)d1).On)
                                retval = true;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// status must be set before calling, since this overload reads it with no fallback for
        /// null. editType picks the field for Filter, Dynamic and DynamicTime pairs. Volume, Xover,
        /// SystemDelay, GateTime, Gate and DynamicGain pairs each compare one fixed field whatever
        /// the edit type.
        /// </summary>
        protected bool differentData(GuiEditType editType)
        {
            bool retval = false;

            foreach (DataType d1 in ConnectedData)
            {
                foreach (DataType d2 in ConnectedData)
                {
                    if (this.status.GetChannelStatus(d1.Channel) && this.status.GetChannelStatus(d2.Channel))
                    {
                        if (d1 is Filter && d2 is Filter)
                        {
                            switch (editType)
                            {
                                case GuiEditType.Gain:
                                    if (((Filter)d2).Gain != ((Filter)d1).Gain)
                                        retval = true;
                                    break;
                                case GuiEditType.Freq:
                                    if (((Filter)d2).Freq != ((Filter)d1).Freq)
                                        retval = true;
                                    break;
                                case GuiEditType.Q:
                                    if (((Filter)d2).Q != ((Filter)d1).Q)
                                        retval = true;
                                    break;
                            }
                        }

                        if (d1 is Volume && d2 is Volume)
                            if (((Volume)d2).Gain != ((Volume)d1).Gain)
                                retval = true;

                        if (d1 is Xover && d2 is Xover)
                        {
                            // Crossovers of different Type never count as different, even when
                            // their frequencies differ.
                            if (((Xover)d2).Type == ((Xover)d1).Type && ((Xover)d2).Frequency != ((Xover)d1).Frequency)
                                retval = true;
                        }

                        // Delays are rounded to two decimals, so 1.234 and 1.231 both become 1.23
                        // and match.
                        if (d1 is SystemDelay && d2 is SystemDelay)
                            if (Math.Round(((SystemDelay)d2).Delay, 2) != Math.Round(((SystemDelay)d1).Delay, 2))
                                retval = true;

                        // Only Release is compared for GateTime, whatever editType is.
                        if (d1 is GateTime && d2 is GateTime)
                            if (((GateTime)d2).Release != ((GateTime)d1).Release)
                                retval = true;

                        if (d1 is Gate && d2 is Gate)
                            if (((Gate)d2).Threshold != ((Gate)d1).Threshold)
                                retval = true;

                        if (d1 is Dynamic && d2 is Dynamic)
                        {
                            switch (editType)
                            {
                                case GuiEditType.Limit:
                                    if (((Dynamic)d2).Limit != ((Dynamic)d1).Limit)
                                        retval = true;
                                    break;
                                case GuiEditType.Compress:
                                    if (((Dynamic)d2).Compress != ((Dynamic)d1).Compress)
                                        retval = true;
                                    break;
                                case GuiEditType.Ratio:
                                    if (((Dynamic)d2).Ratio != ((Dynamic)d1).Ratio)
                                        retval = true;
                                    break;
                            }
                        }

                        if (d1 is DynamicTime && d2 is DynamicTime)
                        {
                            switch (editType)
                            {
                                case GuiEditType.Attack:
                                    if (((DynamicTime)d2).Attack != ((DynamicTime)d1).Attack)
                                        retval = true;
                                    break;
                                case GuiEditType.Release:
                                    if (((DynamicTime)d2).Release != ((DynamicTime)d1).Release)
                                        retval = true;
                                    break;
                            }
                        }

                        if (d1 is DynamicGain && d2 is DynamicGain)
                            if (((DynamicGain)d2).Gain != ((DynamicGain)d1).Gain)
                                retval = true;
                    }
                }
            }

            return retval;
        }
    }
}
