/*
 * Draws the static transfer curve of the connected Dynamic and DynamicGain settings: output level
 * against input level, both on a -90 to +25 dB scale. Items come in through ConnectData, filtered
 * later by channel, or ConnectDataList, one list per group member, and their NewData events, like
 * GUI changes, set newData and update. Render builds the grid and labels once, recomputes one path
 * per channel only when newData is set or no bitmap exists, lets renderGraph paint everything into
 * a cached bitmap, and copies that bitmap to the target on every call.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using Calderix.Communication.Types;

namespace Calderix.GUI
{
    /// <summary>
    /// A curve is computed only for a channel that has both a Dynamic and a DynamicGain item; any
    /// other channel still gets a path, left empty.
    /// </summary>
    public sealed class GuiGraphDynamic : GuiElementBase
    {
        /* draws a curve which ist calculated from dynamic and dynamic-gain settings */

        #region variables

        private int outputs;

        #endregion


        #region direct drawing

        /// <summary>
        /// Cached bitmap with grid, curves and labels, made on the first renderGraph at the current
        /// Width and Height and reused afterwards.
        /// </summary>
        private Bitmap graphics_buffer;

        /// <summary>
        /// One path per channel; renderGraph picks brushes by position, and empty paths keep the
        /// positions aligned with channel numbers.
        /// </summary>
        private List<GraphicsPath> pathList;
        private GraphicsPath grid;
        private GraphicsPath text;


        /// <summary>
        /// Group mode draws all paths but the last with shadowBrush and the last with brush.
        /// </summary>
        private SolidBrush shadowBrush;
        private SolidBrush brush;

        //list of datatypes with channel connected to gui element (used only for groups)
        // a list element represents one channel in the group
        private List<List<DataType>> connectedDataList = new List<List<DataType>>();

        //whether new data is present on the connectedData, triggers new drawing
        private bool newData = true;

        #endregion


        #region constructor

        public GuiGraphDynamic(int outputs)
        {
            // outputs sets how many per-channel curves the non-group branch of Render computes.
            this.outputs = outputs;
            brush = new SolidBrush(Color.FromArgb(200, 216, 0, 0));
            shadowBrush = new SolidBrush(Color.FromArgb(100, 100, 100, 100));
        }

        #endregion

        //connect new data
        public void ConnectData(DataType data)
        {
            // Items go into the base ConnectedData list; the non-group branch of Render picks them
            // by Channel.
            ConnectedData.Add(data);

            // attach new data handler
            data.NewData += new EventHandler(data_NewData);
        }


        // signals new data ->  triggers redrawing
        private void data_NewData(object sender, EventArgs e)
        {
            // new data received, existing values have to be changed

            if ((sender is Dynamic) || (sender is DynamicGain))
            {
                // Only Dynamic and DynamicGain senders mark the curves stale; events from other
                // types are ignored.
                update = true;
                newData = true;
            }
        }

        public override void ResetConnectedData()
        {
            // A new delegate for the same method and instance equals the earlier one, so -=
            // removes the subscription; this happens before connectedDataList is cleared, while it
            // still holds the items.
            foreach (DataType d in ConnectedData)
            {
                d.NewData -= new EventHandler(data_NewData);
            }
            foreach (List<DataType> dataList in connectedDataList)
            {
                foreach (DataType dt in dataList)
                {
                    dt.NewData -= new EventHandler(data_NewData);
                }
            }
            base.ResetConnectedData();

            connectedDataList.Clear();
        }

        /// <summary>
        /// A null list is ignored; the list object itself is stored and scanned again on every
        /// recompute.
        /// </summary>
        public void ConnectDataList(List<DataType> dataList)
        {
            if (dataList != null)
            {
                connectedDataList.Add(dataList);
                foreach (DataType dt in dataList)
                {
                    dt.NewData += new EventHandler(data_NewData);
                }
            }
        }

        //on gui changes, triggers redrawing
        protected override void changed(object sender, EventArgs e)
        {
            base.changed(sender, e);
            // GUI changes force a recompute on the next Render and raise the inherited update
            // flag.
            newData = true;
            update = true;
        }

        // overrides function defined in guielement
        public override void Render(Graphics g, ImageAttributes ia)
        {
            base.Render(g, ia);
            // Grid and labels depend on Width and Height and are built once, on the first Render.
            if (grid == null)
            {
                initializeGridPath();
            }
            if (newData || (graphics_buffer == null))
            {
                //the render method may get called often by the painthandler in GuiManager, so
                //it is necessary to determine whether the path/graph has to be updated
                this.newData = false;

                // x is the input level and y the output level in dB; both axes span -90 to +25 dB,
                // 115 dB in all.
                double y;

                float X = (float)Width - 1;
                float Y = (float)Height - 1;
                float x2;
                float y2;
                float x3 = 0;
                float y3 = 0;
                this.pathList = new List<GraphicsPath>();

                if (this.isGroup == true)
                {
                    foreach (List<DataType> datalist in connectedDataList)
                    {
                        GraphicsPath p = new GraphicsPath();
                        this.pathList.Add(p);

                        x3 = 0;
                        y3 = 0;
                        Dynamic dynamic = null;
                        DynamicGain dynamicgain = null;

                        // If a list holds several Dynamic or DynamicGain items, the last of each
                        // kind is used.
                        foreach (DataType dt in datalist)
                        {
                            if (dt is Dynamic)
                            {
                                dynamic = (Dynamic)dt;
                            }
                            if (dt is DynamicGain)
                            {
                                dynamicgain = (DynamicGain)dt;
                            }
                        }

                        // Without both items the path stays empty but remains in pathList.
                        if ((dynamic != null) && (dynamicgain != null))
                        {
                            // Input runs from -90 in 3 dB steps up to 24: 39 points.
                            for (double x = -90; x < 25; x += 3)
                            {
                                y = x;

                                // Above Compress the slope becomes 1 / Ratio, then the result is
                                // capped at Limit. Example with Compress -20, Ratio 4, Limit -12:
                                // input 0 gives 20 / 4 - 20 = -15; input 24 gives -9, capped to
                                // -12; input -30 stays -30. With the dynamic off, y = x.
                                if (dynamic.On)
                                {
                                    if (y > dynamic.Compress)
                                    {
                                        y = ((x - dynamic.Compress) / dynamic.Ratio) + dynamic.Compress;
                                    }
                                    if (y > dynamic.Limit)
                                    {
                                        y = dynamic.Limit;
                                    }
                                }

                                // DynamicGain.Gain shifts the whole curve and is applied whether
                                // or not the dynamic is on.
                                y += dynamicgain.Gain;

                                // x2 maps -90 to 0 and +25 to X; y2 maps -90 to the bottom and +25
                                // to the top, so y = -32.5 lands at half height. Outputs above +25
                                // after the gain land outside the bitmap.
                                x2 = (float)((x + 90) / 115 * X);
                                y2 = Y - (float)(Y * (y + 90) / 115);


                                if (x3 > 0)
                                {
                                    // Input -90 maps to x 0 and x3 starts at 0, so the first
                                    // segment added runs from the second point to the third.
                                    p.AddLine(x3, y3, x2, y2);
                                }

                                x3 = x2;
                                y3 = y2;

                            }
                        }

                    }
                }
                else
                {
                    // Outputs are numbered from 1; only items whose Channel equals i feed curve i.
                    for (int i = 1; i <= this.outputs; i++)    // i is output number
                    {
                        GraphicsPath p = new GraphicsPath();
                        this.pathList.Add(p);

                        x3 = 0;
                        y3 = 0;
                        Dynamic dynamic = null;
                        DynamicGain dynamicgain = null;

                        foreach (DataType dt in ConnectedData)
                        {
                            if ((dt.Channel == i) || isGroup)
                            {
                                if (dt is Dynamic)
                                {
                                    dynamic = (Dynamic)dt;
                                }
                                if (dt is DynamicGain)
                                {
                                    dynamicgain = (DynamicGain)dt;
                                }
                            }
                        }

                        // Same curve calculation and mapping as in the group branch.
                        if ((dynamic != null) && (dynamicgain != null))
                        {
                            for (double x = -90; x < 25; x += 3)
                            {
                                y = x;

                                if (dynamic.On)
                                {
                                    if (y > dynamic.Compress)
                                    {
                                        y = ((x - dynamic.Compress) / dynamic.Ratio) + dynamic.Compress;
                                    }
                                    if (y > dynamic.Limit)
                                    {
                                        y = dynamic.Limit;
                                    }
                                }

                                y += dynamicgain.Gain;

                                x2 = (float)((x + 90) / 115 * X);
                                y2 = Y - (float)(Y * (y + 90) / 115);


                                if (x3 > 0)
                                {
                                    p.AddLine(x3, y3, x2, y2);
                                }

                                x3 = x2;
                                y3 = y2;

                            }
                        }
                    }
                }
                renderGraph();
            }
            // The cached bitmap is copied on every Render, whether or not it was just repainted.
            g.DrawImage(graphics_buffer, this.dimensions);
        }

        // renders the new path on graphics buffer
        private void renderGraph()
        {

            // The eight line brushes are created on each call and disposed at the end;
            // lineBrush[6] and lineBrush[7] share lineBrush[0]'s colour, so channels 7 and 8 look
            // like channel 1.
            SolidBrush[] lineBrush = new SolidBrush[8];
            lineBrush[0] = new SolidBrush(Color.FromArgb(200, 216, 0, 0));
            lineBrush[1] = new SolidBrush(Color.FromArgb(200, 100, 216, 0));
            lineBrush[2] = new SolidBrush(Color.FromArgb(200, 0, 0, 216));
            lineBrush[3] = new SolidBrush(Color.FromArgb(200, 180, 180, 0));
            lineBrush[4] = new SolidBrush(Color.FromArgb(200, 180, 0, 180));
            lineBrush[5] = new SolidBrush(Color.FromArgb(200, 116, 180, 100));
            lineBrush[6] = new SolidBrush(Color.FromArgb(200, 216, 0, 0));
            lineBrush[7] = new SolidBrush(Color.FromArgb(200, 216, 0, 0));
            SolidBrush gridBrush = new System.Drawing.SolidBrush(Color.FromArgb(60, 150, 150, 150));
            SolidBrush textBrush = new System.Drawing.SolidBrush(Color.FromArgb(200, 150, 150, 150));
            ImageAttributes imageAttrib = new System.Drawing.Imaging.ImageAttributes();
            if (graphics_buffer == null)
            {
                // The bitmap is created once with the size at that moment and reused by later
                // calls.
                graphics_buffer = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            }
            Graphics graph_g = Graphics.FromImage(graphics_buffer);
            // Clearing to transparent black removes the previous curves before redrawing.
            graph_g.Clear(Color.FromArgb(0x00000000));

            Rectangle r = new System.Drawing.Rectangle(0, 0, this.Width, this.Height);
            // The grid is drawn before anti-aliasing is switched on; curves and label outlines are
            // smoothed.
            using (Pen pen = new Pen(gridBrush, 1))
                graph_g.DrawPath(pen, this.grid);

            graph_g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            int j = 0;

            if (this.isGroup)
            {
                // Every group curve but the last uses shadowBrush; the last one uses brush.
                Brush tempBrush = shadowBrush;
                for (j = 0; j < this.pathList.Count; j++)
                {
                    if (j + 1 == this.pathList.Count)
                    {
                        tempBrush = this.brush;
                    }

                    using (Pen pen = new Pen(tempBrush, 2))
                        graph_g.DrawPath(pen, pathList[j]);
                }
            }
            else
            {
                // Path k uses lineBrush[k]; j stops at 7, so paths past the eighth reuse
                // lineBrush[7].
                foreach (GraphicsPath g in pathList)
                {
                    using (Pen pen = new Pen(lineBrush[j], 2))
                        graph_g.DrawPath(pen, g);
                    if (j < 7)
                    {
                        j++;
                    }
                }
            }

            using (Pen pen = new Pen(textBrush, 1))
                graph_g.DrawPath(pen, this.text);

            graph_g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;

            graph_g.ResetTransform();
            graph_g.Dispose();
            imageAttrib.Dispose();
            gridBrush.Dispose();
            textBrush.Dispose();
            foreach (SolidBrush b in lineBrush)
            {
                b.Dispose();
            }
        }

        // only called on first render() cycle, calcuates path for grid (static element)
        private void initializeGridPath()
        {
            // Both axes use the same -90 to +25 dB scale, with grid lines every 10 dB from -90 to
            // +20.
            grid = new GraphicsPath();
            text = new GraphicsPath();

            double logf0 = Math.Log10(10);
            double logf1 = Math.Log10(20000);

            float X = (float)Width - 1;
            float Y = (float)Height - 1;

            float X0 = 0;
            float Y0 = 0;
            float X1 = (float)Width;
            float Y1 = 0;
            float Y2 = 0;
            float Y3 = 0;

            Font font = new System.Drawing.Font("Microsoft Sans Serif", 9, FontStyle.Regular, GraphicsUnit.Pixel, 0);

            //y-lines
            float gainMin = -90;
            float gainMax = 25;
            float stroke = 10;

            // Y1 and Y2 hold the left and right x ends, 0 and X, of the horizontal lines; they are
            // reused below as top and bottom of the vertical lines.
            Y1 = X0;
            Y2 = X0 + X;

            for (int i = 0; i < 12; i++)
            {
                Y3 = gainMin + (i * stroke);
                Y3 = Y - Y * (Y3 - gainMin) / (gainMax - gainMin);
                grid.StartFigure();
                grid.AddLine(Y1, Y3, Y2, Y3);
                grid.CloseFigure();
                // Output labels -80 to +20 are placed 8 pixels from the left and 5 above each
                // line; the -90 line at the bottom edge gets none.
                if (i > 0)
                {
                    string textString = Convert.ToString(Math.Round(gainMin + (i * stroke)));
                    text.StartFigure();
                    text.AddString(textString, font.FontFamily, (int)FontStyle.Regular, font.Size, new Point((int)Math.Round(X0 + 8f), (int)Math.Round(Y3 - 5f)), StringFormat.GenericDefault);
                    text.CloseFigure();
                }
            }

            //x-lines
            Y1 = Y0;
            Y2 = Y0 + Y;

            // Vertical lines use the same scale: input -90 at the left edge up to +20 at 110/115
            // of the width.
            for (int i = 0; i < 12; i++)
            {
                X1 = gainMin + (i * stroke);
                X1 = X0 + X * (X1 - gainMin) / (gainMax - gainMin);

                if (i % 2 == 0)
                {
                    grid.StartFigure();
                    grid.AddLine(X1, Y1, X1, Y2);
                    grid.CloseFigure();
                }
                else
                {
                    grid.StartFigure();
                    grid.AddLine(X1, Y1, X1, Y2);
                    grid.CloseFigure();

                    // Both branches add the line, but only odd i, i.e. inputs -80, -60, -40, -20,
                    // 0 and 20, also get a label 10 pixels above the bottom edge.
                    if (i > 0)
                    {
                        string textString = Convert.ToString(Math.Round(gainMin + (i * stroke)));
                        text.StartFigure();
                        text.AddString(textString, font.FontFamily, (int)FontStyle.Regular, font.Size, new Point((int)Math.Round(X1 - 5f), (int)Math.Round(Y1 + Y - 10f)), StringFormat.GenericDefault);
                        text.CloseFigure();
                    }
                }
            }
        }
    }
}
