/*
 * A clickable toggle that draws one of two images, on or off, and picks its image pair by a status
 * id computed from the data objects connected to it. NewData events from connected items call
 * changed, which passes every connected item to changeFromData. That method turns the sender's
 * kind into an id and swaps the on and off images from the id-keyed StatusToggleState dictionary.
 * For status sources the id is the largest status id among them; for switchable functions it is 1
 * if any is on, else 0. A left click flips the value and ignores data events until MouseUp. When a
 * Generator-type toggle is turned off, the click also switches generators off, and then
 * ValueChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using Calderix.Communication.Types;

namespace Calderix.GUI
{
    /// <summary>
    /// Pairs a status id with the images shown while the toggle is on and off. GuiStatusToggle
    /// finds entries by their dictionary key, so StateId itself is not used for lookup.
    /// </summary>
    public class StatusToggleState
    {
        private int stateId;
        private System.Drawing.Image img_on;
        private System.Drawing.Image img_off;

        public StatusToggleState(int stateId, Image img_on, Image img_off)
        {
            this.stateId = stateId;
            this.img_on = img_on;
            this.img_off = img_off;
        }

        public int StateId
        {
            get { return stateId; }
        }

        public System.Drawing.Image ImgOn
        {
            get { return img_on; }
        }

        public System.Drawing.Image ImgOff
        {
            get { return img_off; }
        }
    }

    /// <summary>
    /// The base class supplies dimensions, zoom, offsets and the update flag; every state change
    /// here sets update, and Render resets it to false.
    /// </summary>
    public sealed class GuiStatusToggle : GuiElementBase
    {
        /// <summary>
        /// In the shown code this is raised only from MouseDown after a click; setting Value in
        /// code or a change of images from data does not raise it.
        /// </summary>
        public event ToggleButtonEventHandler ValueChanged;

        /// <summary>
        /// These hold the images currently drawn for each state; changeFromData and the generator
        /// shutdown replace them from imgList, and Render picks one by value.
        /// </summary>
        private Image off;
        private Image on;

        private Font font;

        private bool value = false;
        /// <summary>
        /// Setting Value from code runs the same generator shutdown as a click that turns the
        /// toggle off, but raises no ValueChanged event.
        /// </summary>
        public bool Value
        {
            get { return value; }
            set
            {
                this.value = value;
                // This has to follow the assignment, because disableGenerator reads this.value;
                // when the new value is true, it changes nothing.
                disableGenerator();
                update = true;
            }
        }

        /// <summary>
        /// Maps status ids to image pairs. Entry 0 is also where the images are reset when
        /// generators are switched off.
        /// </summary>
        private Dictionary<int, StatusToggleState> imgList;

        /// <summary>
        /// Set once in the constructor; only the Generator value changes behaviour, in
        /// disableGenerator and in the click handler.
        /// </summary>
        private FunctionStatusType functionStatusType; // Type of Function to Switch
        public FunctionStatusType FunctionType
        {
            get
            {
                return functionStatusType;
            }
        }
        //Signal Type Generator: If button is switched off, disable all generator.
        //Channelstatus has not to be checked, because disabling is no configurtation of channel status.
        private void disableGenerator()
        {
            // Acts only when the toggle is off and its type is Generator. Each connected
            // GeneratorSwitch is set off and each Generator gets Flags 0, and each match resets
            // the status id and images to entry 0.
            if ((!this.value) && (functionStatusType == FunctionStatusType.Generator))
            {
                foreach (var data in ConnectedData)
                {
                    GeneratorSwitch generatorSwitch = data as GeneratorSwitch;
                    if (generatorSwitch != null)
                    {
                        generatorSwitch.On = false;
                        // Setting lastStatusId to 0 matches the images just loaded, so a later
                        // data event reporting id 0 does not reload them.
                        lastStatusId = 0;
                        // imgList always holds key 0; an empty image list gets the blank pair there.
                        on = imgList[0].ImgOn;
                        off = imgList[0].ImgOff;
                        update = true;
                    }
                    Generator generator = data as Generator;
                    if (generator != null)
                    {
                        // changeFromData reads Flags 0 as a stopped generator, giving id 0.
                        generator.Flags = 0;
                        lastStatusId = 0;
                        on = imgList[0].ImgOn;
                        off = imgList[0].ImgOff;
                        update = true;
                    }
                }
            }
        }

        /// <summary>
        /// This is the id whose images are loaded, starting at -1 so that the first non-negative id
        /// differs from it. changeFromData starts from this value, so a sender type it does not
        /// handle keeps the previous id.
        /// </summary>
        private int lastStatusId = -1;

        private string text = "";
        /// <summary>
        /// Render draws this 3 px in from the element's corner; an empty string draws nothing.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                update = true;
            }
        }

        /// <summary>
        /// An empty image list uses blank 32x16 bitmaps, kept as the images of id 0; a status id
        /// without images keeps the images shown.
        /// </summary>
        public GuiStatusToggle(Dictionary<int, StatusToggleState> imgList, FunctionStatusType functionStatusType)
        {
            // A non-empty list takes the element size from entry 0's off image; the blank branch
            // leaves dimensions unchanged here.
            if (imgList.Count > 0)
            {
                this.imgList = imgList;

                off = imgList[0].ImgOff; // default image status-off 
                on = imgList[0].ImgOn;   // default image status-on 

                // Render copies a source area of exactly this size from whichever image is
                // current, starting at its top-left.
                dimensions.Width = off.Width;
                dimensions.Height = off.Height;
            }
            else  // no images for the toggle
            { 
                off = new Bitmap(32, 16);
                on = new Bitmap(32, 16);
                this.imgList = new Dictionary<int, StatusToggleState> { { 0, new StatusToggleState(0, on, off) } };
            }

            this.functionStatusType = functionStatusType;

            // With GraphicsUnit.Pixel the size 11 is in pixels, not points.
            font = new Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
        }

        /// <summary>
        /// This subscribes changed to the item's NewData and ignores null. Connecting the same item
        /// twice adds it twice and subscribes twice, so every event is then handled twice.
        /// </summary>
        public void ConnectData(DataType data)
        {
            if (data != null)
            {
                ConnectedData.Add(data);

                data.NewData += changed;
            }
        }

        /// <summary>
        /// Entries are added and subscribed in list order, as in the single-item overload; a null
        /// list does nothing.
        /// </summary>
        public void ConnectData(List<DataType> dataList)
        {
            if (dataList != null)
            {
                foreach (DataType d in dataList)
                {
                    ConnectedData.Add(d);

                    d.NewData += changed;
                }
            }
        }

        /// <summary>
        /// changed and MouseDown use this status for items flagged EditOnlyIfChannelActive when
        /// isNoGroup is set, so it must be connected before such items raise data or are clicked.
        /// </summary>
        public override void ConnectChannelStatus(ChannelStatus status)
        {
            this.status = status;
        }

        /// <summary>
        /// Does nothing while locked, that is, between a handled click and MouseUp. Otherwise every
        /// connected item, not only the sender, goes through changeFromData, so the images are
        /// recomputed from all sources.
        /// </summary>
        protected override void changed(object sender, EventArgs e)
        {
            if (!locked)
            {
                // An indexed loop with try/catch: if reading an entry throws, that entry is
                // treated as null and skipped, and the loop goes on.
                for (int i = 0; i < ConnectedData.Count; i++)
                {
                    DataType d = null;
                    try
                    {
                        d = ConnectedData[i];
                    }
                    catch
                    {
                        d = null;
                    }
                    if (d != null)
                    {
                        // Items restricted to active channels are applied only while status
                        // reports their channel visible; all other items are always applied.
                        if ((d.EditOnlyIfChannelActive) && (isNoGroup))
                        {
                            if (status.ChannelVisible(d.Channel))
                            {
                                changeFromData(d);
                            }
                        }
                        else
                        {
                            changeFromData(d);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first connected item of this type, or null. The next three helpers do the
        /// same for Controls, Standby and the amp status type.
        /// </summary>
        private DeviceStatusDataType getDeviceStatus()
        {
            foreach (DataType d in ConnectedData)
            {
                if (d is DeviceStatusDataType)
                {
                    return (DeviceStatusDataType)d;
                }
            }
            return null;
        }
        private Controls getControls()
        {
            foreach (DataType d in ConnectedData)
            {
                if (d is Controls)
                {
                    return (Controls)d;
                }
            }
            return null;
        }
        private Standby getStandby()
        {
            foreach (DataType d in ConnectedData)
            {
                if (d is Standby)
                {
                    return (Standby)d;
                }
            }
            return null;
        }
        private JalsatiaAmpStatus getJalsatiaAmpStatus()
        {
            foreach (DataType d in ConnectedData)
            {
                if (d is JalsatiaAmpStatus)
                {
                    return (JalsatiaAmpStatus)d;
                }
            }
            return null;
        }
        /// <summary>
        /// Computes a status id from the sender's kind and loads the images for it. For the four
        /// status kinds the id is the largest id among them, e.g. device 0, controls 2 and standby
        /// 1 give 2. For the switchable kinds the id is 1 if any connected item of the sender's
        /// kind is on, and 0 otherwise.
        /// </summary>
        private void changeFromData(DataType sender)
        {
            
            // Starting from the current id means that a sender of any other type produces no
            // change.
            int idx = lastStatusId;
            if (sender is DeviceStatusDataType)
            {
                DeviceStatusDataType deviceStatus = (DeviceStatusDataType)sender;
                Controls controls = getControls();
                Standby standby = getStandby();
                JalsatiaAmpStatus bampStatus = getJalsatiaAmpStatus();

                // The sender's id is raised to any larger id of the other three status sources.
                // Only the first connected instance of each kind counts, so further instances of a
                // kind are ignored.
                idx = deviceStatus.GetStatusId();
                if (controls != null)
                {
                    if (controls.GetStatusId() > idx)
                    {
                        idx = controls.GetStatusId();
                    }
                }
                if (standby != null)
                {
                    if (standby.GetStatusId() > idx)
                    {
                        idx = standby.GetStatusId();
                    }
                }
                if (bampStatus != null)
                {
                    if (bampStatus.GetStatusId() > idx)
                    {
                        idx = bampStatus.GetStatusId();
                    }
                }
            }
            // The same maximum, starting from the Controls id.
            if (sender is Controls)
            {
                Controls controls = (Controls)sender;
                DeviceStatusDataType deviceStatus = getDeviceStatus();
                Standby standby = getStandby();
                JalsatiaAmpStatus bampStatus = getJalsatiaAmpStatus();

                idx = controls.GetStatusId();
                if (deviceStatus != null)
                {
                    if (deviceStatus.GetStatusId() > idx)
                    {
                        idx = deviceStatus.GetStatusId();
                    }
                }
                if (standby != null)
                {
                    if (standby.GetStatusId() > idx)
                    {
                        idx = standby.GetStatusId();
                    }
                }
                if (bampStatus != null)
                {
                    if (bampStatus.GetStatusId() > idx)
                    {
                        idx = bampStatus.GetStatusId();
                    }
                }
            }
            // Here standby counts by IsStandby, while the other branches use standby.GetStatusId()
            // for it.
            if (sender is Standby)
            {
                Standby standby = (Standby)sender;
                Controls controls = getControls();
                DeviceStatusDataType deviceStatus = getDeviceStatus();
                JalsatiaAmpStatus bampStatus = getJalsatiaAmpStatus();

                // Standby contributes id 1 while in standby and id 0 otherwise.
                if (standby.IsStandby)
                {
                    idx = 1;
                }
                else
                {
                    idx = 0;
                }
                if (deviceStatus != null)
                {
                    if (deviceStatus.GetStatusId() > idx)
                    {
                        idx = deviceStatus.GetStatusId();
                    }
                }
                if (controls != null)
                {
                    if (controls.GetStatusId() > idx)
                    {
                        idx = controls.GetStatusId();
                    }
                }
                if (bampStatus != null)
                {
                    if (bampStatus.GetStatusId() > idx)
                    {
                        idx = bampStatus.GetStatusId();
                    }
                }
            }
            // The same maximum, starting from the amp status id.
            if (sender is JalsatiaAmpStatus)
            {
                JalsatiaAmpStatus bampStatus = (JalsatiaAmpStatus)sender;
                Controls controls = getControls();
                DeviceStatusDataType deviceStatus = getDeviceStatus();
                Standby standby = getStandby();

                idx = bampStatus.GetStatusId();
                if (deviceStatus != null)
                {
                    if (deviceStatus.GetStatusId() > idx)
                    {
                        idx = deviceStatus.GetStatusId();
                    }
                }
                if (controls != null)
                {
                    if (controls.GetStatusId() > idx)
                    {
                        idx = controls.GetStatusId();
                    }
                }
                if (standby != null)
                {
                    if (standby.GetStatusId() > idx)
                    {
                        idx = standby.GetStatusId();
                    }
                }
            }
            // Only items of the sender's own kind are checked: e.g. three connected filters with
            // one on give 1, and with none on give 0. The blocks below work the same way.
            if (sender is Filter)
            {
                idx = 0;
                foreach (var d in ConnectedData)
                {
                    if (d is Filter && ((Filter)d).On)
                    {
                        idx = 1;
                    }
                }
            }
            if (sender is Routing)
            {
                idx = 0;
                foreach (var d in ConnectedData)
                {
                    if (d is Routing && ((Routing)d).On)
                    {
                        idx = 1;
                    }
                }
            }
            // Dynamic and Gate count together: a sender of either kind gives 1 if any connected
            // Dynamic or Gate is on.
            if (sender is Dynamic || sender is Gate)
            {
                idx = 0;
                foreach (var d in ConnectedData)
                {
                    if (d is Dynamic && ((Dynamic)d).On)
                    {
                        idx = 1;
                    }
                    if (d is Gate && ((Gate)d).On)
                    {
                        idx = 1;
                    }
                }
            }
            if (sender is Xover)
            {
                idx = 0;
                foreach (var d in ConnectedData)
                {
                    if (d is Xover && ((Xover)d).On)
                    {
                        idx = 1;
                    }
                }
            }
            if (sender is SystemDelay)
            {
                idx = 0;
                foreach (var d in ConnectedData)
                {
                    if (d is SystemDelay && ((SystemDelay)d).On)
                    {
                        idx = 1;
                    }
                }
            }
            // Generators are tested by nonzero Flags instead of an On property; Flags 0, as
            // written by the generator shutdown, counts as off.
            if (sender is Generator)
            {
                idx = 0;
                foreach (var d in ConnectedData)
                {
                    if ((d is Generator) && (((Generator)d).Flags != 0))
                    {
                        idx = 1;
                    }
                }
            }
            if (sender is GeneratorSwitch)
            {
                idx = 0;
                foreach (var d in ConnectedData)
                {
                    if (d is GeneratorSwitch && ((GeneratorSwitch)d).On)
                    {
                        idx = 1;
                    }
                }
            }
            // Images are reloaded only on a change to a non-negative id that imgList holds.
            if ((idx >= 0) && (lastStatusId != idx) && imgList.ContainsKey(idx))
            {
                on = imgList[idx].ImgOn;
                off = imgList[idx].ImgOff;
                update = true;
            }
            // The id is stored even when it has no entry or is negative. For example, ids 2, then
            // 7 with no entry, then 2 keep pair 2 on screen and reload it on the second 2.
            lastStatusId = idx;
        }

        /// <summary>
        /// Set by a handled click and cleared by MouseUp; while set, changed drops every data
        /// event.
        /// </summary>
        private bool locked = false;

        /// <summary>
        /// When true, MouseDown ignores all clicks.
        /// </summary>
        public bool CatchNoMouse = false;

        /// <summary>
        /// Handles only a left click that no other handler has caught and that lands inside the
        /// zoomed, offset bounds. It flips value, marks the event caught and locks out data updates
        /// until MouseUp.
        /// </summary>
        public override void MouseDown(GuiMouseEventArgs e)
        {
            if ((!CatchNoMouse) && (e.NotCatched))
            {
                RectangleF hitRect = RectangleTools.Zoom(dimensions, zoom, offset_x, offset_y, view_x, view_y);

                // The click point becomes a zero-size rectangle for the intersection test.
                if (hitRect.IntersectsWith(new Rectangle(e.Location, new Size())) && (e.Button == MouseButtons.Left))
                {
                    // The field is set directly, not through Value, so disableGenerator is not
                    // called; the loop below does the shutdown, with the per-channel check.
                    value = !value;

                    update = true;

                    e.Catched();

                    // Set before the data objects are changed, so any NewData events raised while
                    // changing them are dropped by changed and do not replace the images.
                    locked = true;

                    foreach (var data in ConnectedData)
                    {

                        bool changeChannelData = false;

                        // For restricted items this uses status.GetChannelStatus, whereas changed
                        // uses ChannelVisible.
                        if ((data.EditOnlyIfChannelActive) && (isNoGroup))
                        {
                            if (status.GetChannelStatus(data.Channel))
                            {
                                changeChannelData = true;
                            }
                        }
                        else
                        {
                            changeChannelData = true;
                        }

                        if (changeChannelData)
                        {

                            // Only turning a Generator-type toggle off writes to data; turning it
                            // on writes nothing to the connected items here.
                            if ((!this.value) && (functionStatusType == FunctionStatusType.Generator))
                            {
                                //Disable individual generator
                                GeneratorSwitch generatorSwitch = data as GeneratorSwitch;
                                if (generatorSwitch != null)
                                {
                                    generatorSwitch.On = false;
                                    lastStatusId = 0;
                                    on = imgList[0].ImgOn;
                                    off = imgList[0].ImgOff;
                                    update = true;
                                }

                                //Disable dynamic HP-C11 generator
                                Generator generator = data as Generator;
                                if (generator != null)
                                {
                                    generator.Flags = 0;
                                    lastStatusId = 0;
                                    on = imgList[0].ImgOn;
                                    off = imgList[0].ImgOff;
                                    update = true;
                                }
                            }
                        }
                    }     

                    // Raised after all data changes, carrying the new value; the lock stays held
                    // until MouseUp.
                    if (ValueChanged != null)
                    {
                        ToggleButtonEventArgs ev = new ToggleButtonEventArgs(value);

                        ValueChanged(this, ev);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the lock on any mouse-up, whichever button and wherever it happens, even when
        /// no click was handled.
        /// </summary>
        public override void MouseUp(MouseEventArgs e)
        {
            locked = false;
        }

        /// <summary>
        /// Draws the current image through ia, then the border, then the optional text on top.
        /// </summary>
        public override void Render(Graphics g, ImageAttributes ia)
        {
            base.Render(g, ia);

            // Cleared before drawing; setters, data changes and clicks set it again.
            update = false;

            Image img;

            if (value)
            {
                img = on;
            }
            else
            {
                img = off;
            }

            g.DrawImage(img, dimensions, 0, 0, dimensions.Width, dimensions.Height, GraphicsUnit.Pixel, ia);

            drawBorder(g, img);

            if (text != "")
            {
                System.Drawing.Color txtColor;

                if (value == true)
                {
                    txtColor = CalderixColors.TextButtonPressed;
                }
                else
                {
                    txtColor = CalderixColors.TextButtonUnpressed;
                }

                // Text colour follows the pressed state.
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(txtColor))
                    g.DrawString(text, font, brush, this.X + 3, this.Y + 3);
            }
        }
    }
}
