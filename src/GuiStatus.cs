/*
 * Shows an on or off image with a caption; the state comes from amplifier status data chosen by
 * the function number. ConnectData subscribes changed to each data object, changed reads the state
 * from every connected object, and Render picks the image and text colour from that state.
 */
using Calderix.Communication.Types;
using System;
using System.Collections.Generic;
using Drawing = System.Drawing;
using Imaging = System.Drawing.Imaging;

namespace Calderix.GUI
{
    public sealed class GuiStatus : GuiElementBase
    {
        Drawing.Image off;
        Drawing.Image on;
        bool value;
        string text = "";
        Drawing.Font font;
        /// <summary>
        /// Selects which status is read: values 1 to 8 index the Controls amplifier status array,
        /// and 1 or 2 pick a channel protection flag of BittnerAmpStatus.
        /// </summary>
        int function;

        public GuiStatus(Drawing.Image off, Drawing.Image on, int function)
        {
            this.off = off;
            this.on = on;
            this.function = function;
            dimensions.Width = off.Width;
            dimensions.Height = off.Height;
            this.font = new Drawing.Font("Microsoft Sans Serif", 9f, Drawing.FontStyle.Regular, Drawing.GraphicsUnit.Pixel, ((byte)(0)));
        }

        public void ConnectData(List<DataType> dataList)
        {
            if (dataList != null)
            {
                foreach (DataType data in dataList)
                {
                    ConnectedData.Add(data);
                    data.NewData += new EventHandler(changed);
                }
            }
        }

        protected override void changed(object sender, EventArgs e)
        {
            // Every connected object is read on each event, not only the sender, so when several
            // objects match, the last one in the list decides.
            foreach (DataType data in ConnectedData)
            {
                if (data is Controls)
                {
                    if (function >= 1 && function <= 8)
                    {
                        this.value = ((Controls)data).AmpStatArray[function - 1];
                        update = true;
                    }
                }
                if (data is BittnerAmpStatus)
                {
                    // Protection flags are inverted, so an unprotected channel shows on. Any other
                    // function value still sets update but leaves value unchanged.
                    if (function == 1)
                    {
                        this.value = !((BittnerAmpStatus)data).ProtectCh1;
                    }
                    else if (function == 2)
                    {
                        this.value = !((BittnerAmpStatus)data).ProtectCh2;
                    }
                    update = true;
                }
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                update = true;
            }
        }

        public override void Render(Drawing.Graphics g, Imaging.ImageAttributes ia)
        {
            base.Render(g, ia);
            this.update = false;
            Drawing.Image img = this.off;
            Drawing.Color color = CalderixColors.TextButtonUnpressed;
            // The on state uses the on image and pressed text colour; the caption sits 3 pixels in
            // from the top-left.
            if (this.value)
            {
                img = this.on;
                color = CalderixColors.TextButtonPressed;
            }
            g.DrawImage(img, this.dimensions);
            drawBorder(g, img);
            using (Drawing.SolidBrush brush = new Drawing.SolidBrush(color))
                g.DrawString(this.text, font, brush, this.X + 3, this.Y + 3);
        }
    }
}
