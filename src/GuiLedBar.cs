/*
 * Shows one image from a threshold list, chosen by a single entry of a Signals array, optionally
 * centred on a background image. ConnectData subscribes to data objects. Each NewData from a
 * Signals sender with a changed value chooses an image and sets update only when the choice
 * differs, and Render then draws the background and the image.
 */
using Calderix.Communication.Types;
using System;
using System.Collections.Generic;
using Drawing = System.Drawing;
using Imaging = System.Drawing.Imaging;

namespace Calderix.GUI
{
    public sealed class GuiLedBarImage
    {
        public Drawing.Image Image;
        public int Value;

        public GuiLedBarImage(Drawing.Image image, int value)
        {
            Image = image;
            Value = value;
        }
    }

    public sealed class GuiLedBar : GuiElementBase
    {
        private List<GuiLedBarImage> imgList;
        int signalIndex;
        Drawing.Image currentImage;
        /// <summary>
        /// Starting at -1000 makes the first signal sample count as a change unless it equals
        /// -1000.
        /// </summary>
        int currentValue = -1000;
        Drawing.Image background;

        public GuiLedBar(Drawing.Image background, List<GuiLedBarImage> imgList, int signalIndex)
        {
            this.imgList = imgList;
            this.signalIndex = signalIndex;
            this.background = background;
            // Size comes from the background if one is given, otherwise from the first list image;
            // an empty list leaves both the size and the image unset.
            if (imgList.Count > 0)
            {
                this.currentImage = imgList[0].Image;
                if (background == null)
                {
                    dimensions.Width = imgList[0].Image.Width;
                    dimensions.Height = imgList[0].Image.Height;
                }
                else
                {
                    dimensions.Width = background.Width;
                    dimensions.Height = background.Height;
                }
            }
        }

        public void ConnectData(DataType data)
        {
            ConnectedData.Add(data);
            data.NewData += new EventHandler(data_NewData);
        }

        public void ConnectData(List<DataType> dataList)
        {
            if (dataList != null)
            {
                foreach (DataType data in dataList)
                {
                    ConnectedData.Add(data);
                    data.NewData += new EventHandler(data_NewData);
                }
            }
        }

        private void data_NewData(object sender, EventArgs e)
        {
            if (sender is Signals && ((Signals)sender).SignalArray.Length > signalIndex &&
                this.currentValue != ((Signals)sender).SignalArray[signalIndex])
            {
                currentValue = ((Signals)sender).SignalArray[signalIndex];

                Drawing.Image tmpImage = null;
                // Keeps the last image whose Value is below the signal, so with the list in
                // ascending order the highest passed threshold wins. Example: thresholds -40, -20,
                // 0 and signal -10 select the -20 image. A signal at or below every threshold
                // gives null, and no bar image is drawn.
                foreach (GuiLedBarImage image in imgList)
                {
                    if (image.Value < this.currentValue)
                    {
                        tmpImage = image.Image;
                    }
                }

                if (this.currentImage != tmpImage)
                {
                    currentImage = tmpImage;
                    update = true;
                }
            }
        }

        public override void Render(Drawing.Graphics g, Imaging.ImageAttributes ia)
        {
            base.Render(g, ia);

            if (background != null)
            {
                g.DrawImage(background, dimensions);
                if (currentImage != null)
                {
                    // Centres the image on the background; with background width 40 and image
                    // width 31 the offset 4.5 rounds to even, giving 4.
                    int xOffset = (int)Math.Round(((double)dimensions.Width - (double)currentImage.Width) / 2.0);
                    int yOffset = (int)Math.Round(((double)dimensions.Height - (double)currentImage.Height) / 2.0);
                    g.DrawImage(currentImage, dimensions.X + xOffset, dimensions.Y + yOffset);
                }
            }
            else if (currentImage != null)
            {
                // Without a background, the image is stretched to the element's size.
                g.DrawImage(currentImage, dimensions);
            }
        }
    }
}
