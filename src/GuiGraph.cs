/*
 * Draws the combined frequency response of connected Filter and Xover settings as curves on a
 * log-frequency grid from 10 Hz to 20 kHz and -12 to +12 dB. Data arrives through ConnectData, as
 * one flat list later filtered by channel number, or through ConnectDataList, as one list per
 * group member. Both subscribe to NewData, so a Filter, Xover or ChannelName event, like a GUI
 * change, sets newData and update. Render builds the static grid and label paths once, recomputes
 * one path per channel only when newData is set or no bitmap exists, and lets renderGraph paint
 * grid, curves and labels into a cached bitmap. Every Render then copies that bitmap to the target
 * and draws the channel names on top of it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

using Calderix.Communication.Types;


namespace Calderix.GUI
{
    /// <summary>
    /// In group mode one curve is drawn per inner list of connectedDataList, all but the last with
    /// shadowBrush; otherwise one curve is drawn per output number 1..outputs from ConnectedData,
    /// each coloured by position with lineBrush.
    /// </summary>
    public sealed class GuiGraph : GuiElementBase
    {
        #region variables

        /// <summary>
        /// Number of output channels: sets how many curves the non-group branch computes and
        /// selects the fixed channel-name layout in Render, which exists for 1, 2, 4, 6 and 8
        /// outputs only.
        /// </summary>
        private int outputs;

        #endregion


        #region direct drawing

        /// <summary>
        /// Cached bitmap holding grid, curves and labels; created on the first renderGraph at the
        /// element's Width and Height and then reused, so a Render without new data only copies it.
        /// </summary>
        private Bitmap graphics_buffer;

        /// <summary>
        /// One path per channel, replaced by a new list on every recompute; renderGraph picks each
        /// path's brush by its position in this list.
        /// </summary>
        private List<GraphicsPath> pathList;
        /// <summary>
        /// Grid lines and axis-label outlines, built once by initializeGridPath on the first Render
        /// and not rebuilt afterwards.
        /// </summary>
        private GraphicsPath grid;
        private GraphicsPath text;

        /// <summary>
        /// Vertical range in dB: gainMin maps to the bottom edge and gainMax to the top, so 0 dB
        /// lies at half the height.
        /// </summary>
        private const float gainMax = 12;
        private const float gainMin = -12;

        /// <summary>
        /// Used in group mode for every curve except the last, which gets brush instead.
        /// </summary>
        private SolidBrush shadowBrush;
        private SolidBrush brush;

        /// <summary>
        /// Channel number to its ChannelName, filled by ConnectData; Render draws these names
        /// directly on the target graphics after the bitmap copy, so they are not part of the
        /// cached bitmap.
        /// </summary>
        private Dictionary<int, ChannelName> channelNames = new Dictionary<int, ChannelName>();

        //list of datatypes with channel connected to gui element (used only for groups)
        // a list element represents one channel in the group
        private List<List<DataType>> connectedDataList = new List<List<DataType>>();

        //whether new data is present on the connectedData, triggers new drawing
        private bool newData = true;

        //solid brush for lines
        private SolidBrush[] lineBrush = new SolidBrush[8];

        #endregion


        #region constructor

        public GuiGraph(int outputs)
        {
            this.outputs = outputs;
            brush = new SolidBrush(Color.FromArgb(200, 216, 0, 0));
            shadowBrush = new SolidBrush(Color.FromArgb(100, 100, 100, 100));

            // lineBrush[k] colours the curve of output k + 1 and, in Render, the name of channel k
            // + 1, so a name always matches its curve; brush above uses the same colour as
            // lineBrush[0].
            lineBrush[0] = new SolidBrush(Color.FromArgb(200, 216, 0, 0));
            lineBrush[1] = new SolidBrush(Color.FromArgb(200, 100, 216, 0));
            lineBrush[2] = new SolidBrush(Color.FromArgb(200, 0, 0, 216));
            lineBrush[3] = new SolidBrush(Color.FromArgb(200, 180, 180, 0));
            lineBrush[4] = new SolidBrush(Color.FromArgb(200, 180, 0, 180));
            lineBrush[5] = new SolidBrush(Color.FromArgb(200, 116, 180, 100));
            lineBrush[6] = new SolidBrush(Color.FromArgb(200, 216, 180, 216));
            lineBrush[7] = new SolidBrush(Color.FromArgb(200, 216, 216, 180));
        }

        #endregion

        //connect new data
        public void ConnectData(DataType data)
        {
            // Every item goes into the base ConnectedData list, which the non-group branch of
            // Render scans and filters by Channel.
            ConnectedData.Add(data);

            // attach new data handler
            data.NewData += new EventHandler(data_NewData);

            // Dictionary.Add throws ArgumentException if a ChannelName for the same channel is
            // already stored, so each channel can carry one name until ResetConnectedData clears
            // them.
            if (data is ChannelName)
            {
                // Render draws the names of the channels that have one.
                channelNames.Add(data.Channel, (ChannelName)data);
            }
        }

        //on gui changes, triggers redrawing
        protected override void changed(object sender, EventArgs e)
        {
            // A GUI change invalidates the cached curves: newData makes the next Render recompute
            // all paths and repaint the bitmap, and the inherited update flag is raised the same
            // way data_NewData raises it.
            base.changed(sender, e);

            newData = true;
            update = true;
        }

        /// <summary>
        /// Group lists and channel names are cleared together with the base data, so a group does
        /// not keep drawing curves or names for data that is no longer connected.
        /// </summary>
        public override void ResetConnectedData()
        {
            // A newly built delegate for the same method and instance equals the one added in
            // ConnectData or ConnectDataList, so -= removes that earlier subscription; handlers
            // are removed first, while the lists still hold the items.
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
            channelNames.Clear();
        }

        /// <summary>
        /// A null list is ignored. The list object itself is stored, so items the caller adds to it
        /// later are included in the next recompute but receive no NewData handler.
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

        // signals new data ->  triggers redrawing
        private void data_NewData(object sender, EventArgs e)
        {
            // new data received, existing values have to be changed
            if ((sender is Filter) || (sender is Xover) || (sender is ChannelName))
            {
                // Only Filter, Xover and ChannelName senders get here; events from other types
                // leave the cached curves unchanged.
                newData = true;
                update = true;
            }
        }

        // overrides function defined in guielement
        public override void Render(Graphics g, ImageAttributes ia)
        {
            base.Render(g, ia);
            // Grid and label paths depend on Width and Height and are built once, on the first
            // Render.
            if (grid == null)
            {
                initializeGridPath();
            }
            //if an update is necessary, re-calculate the lines and draw them on the buffer
            if (newData || (graphics_buffer == null))
            {
                //the render method may get called often by the painthandler in GuiManager, so
                //it is necessary to determine whether the path/graph has to be updated
                this.newData = false;

                // Curves are recomputed from scratch each time, one path per channel, in the order
                // renderGraph will colour them.
                this.pathList = new List<GraphicsPath>();

                double logf;    // frequency on log scale
                double s;       // innner variable for calculations
                double A_x;     // A(X)
                double Aa_x;
                double Ab_x;
                double L;       // dB

                // Axis ends in log10: 1 for 10 Hz and about 4.301 for 20 kHz. A frequency f lands
                // at (log10 f - 1) / 3.301 of the width, so 1 kHz sits at about 0.606 of the
                // width.
                double logf0 = Math.Log10(10d); // log10 of lowest frequency to display
                double logf1 = Math.Log10(20000d);  // log10 of highest frequency to display

                // Width - 1 and Height - 1 are the last pixel positions, so 20 kHz and gainMax map
                // onto the last column and row of the bitmap.
                float width = (float)Width - 1;
                float height = (float)Height - 1;

                float X;
                float Y;
                float Xpre;
                float Ypre;

                //draw for groups
                if (this.isGroup == true)
                {
                    // Each inner list is one group member; all Filter and Xover items in it are
                    // multiplied into a single curve regardless of their Channel value.
                    foreach (List<DataType> datalist in connectedDataList)
                    {
                        //create a new path for every channel
                        GraphicsPath p = new GraphicsPath();
                        this.pathList.Add(p);

                        //start with coords at origin to initiate drawing process
                        X = 0;
                        Y = 0;

                        // The frequency grows by 3 percent per step (10, 10.3, 10.609, ...),
                        // giving 258 points below 20000, the last at about 19.92 kHz.
                        for (logf = 10; logf < 20000; logf *= 1.03)	// logf: logarithmic frequency
                        {
                            //first reset the output value of A(X)-Target to neutral
                            L = 1;

                            //now calculate the values of all filters (one for each channel)
                            //and multiply them, thus achieving the overall filtercurve of all
                            //filters for the current channel

                            foreach (DataType dt in datalist)
                            {
                                // A filter that is off or has Gain 0 would contribute a factor of
                                // 1, so it is skipped.
                                if ((dt is Filter) && ((Filter)dt).On && (((Filter)dt).Gain != 0))
                                {
                                    // s is (f / Freq) squared. At f = Freq, s = 1 and Aa_x = 0, so
                                    // the factor below reduces to A_x squared and the later
                                    // 20*log10 gives 40*log10(A_x), the value of Gain / 40 times
                                    // 40. Far from Freq, Aa_x dominates numerator and denominator
                                    // and the factor tends to 1, which is 0 dB. A larger Q makes
                                    // Ab_x larger and the s terms smaller, so the bump narrows.
                                    s = Math.Pow(logf / ((Filter)dt).Freq, 2);

                                    Aa_x = Math.Pow((s - 1), 2);
                                    Ab_x = Math.Pow(((Filter)dt).Q / 2, 2);
                                    A_x = Math.Pow(10, ((Filter)dt).Gain / 40);

                                    L *= ((Aa_x + s *
                                        A_x / Ab_x) / (Aa_x + s / A_x / Ab_x));

                                }

                                // Xover factors use s = (f / Frequency) squared; both types give
                                // 1/2 at f = Frequency, about -6.02 dB after the conversion to dB.
                                // An Xover of any other type contributes 1.
                                if (dt is Xover)
                                {
                                    Xover x = (Xover)dt;

                                    if (x.On)
                                    {
                                        s = Math.Pow(logf / x.Frequency, 2);
                                        if (x.Type == XoverType.LinkwitzRiley)
                                        {
                                            // s^2 / (s^2 + 1) tends to 0 well below Frequency and
                                            // to 1 well above it, so this type attenuates the low
                                            // end.
                                            L *= Math.Pow(s, 2) /
                                            (Math.Pow(s, 2) + 1);
                                        }
                                        if (x.Type == XoverType.Butterworth)
                                        {
                                            // 1 / (s^2 + 1) is the mirror case: 1 well below
                                            // Frequency, falling toward 0 above it, so this type
                                            // attenuates the high end.
                                            L *= 1 / (Math.Pow(s, 2) + 1);
                                        }
                                    }
                                }
                            }

                            // Converts the product to dB; with no active items L stays 1 and the
                            // curve is the 0 dB line at half height.
                            L = 20 * Math.Log10(L);

                            //save new position of line, scale by width and height of window
                            Xpre = (float)(((Math.Log10(logf) - logf0) / (logf1 - logf0)) * width);
                            // Y flips the scale: L = -12 gives height (bottom), 0 gives height /
                            // 2, and +12 gives 0 (top); results beyond ±12 dB land outside the
                            // bitmap.
                            Ypre = height - ((float)(height * (L - gainMin) / (gainMax - gainMin)));

                            //add points on path if it is not the first iteration
                            if (X > 0)
                            {
                                // The first frequency, 10 Hz, maps to X 0, so X is still 0 on the
                                // first two iterations and the drawn curve starts from the second
                                // point.
                                p.AddLine(X, Y, Xpre, Ypre);
                            }

                            //last values for next iteration of loop
                            X = Xpre;
                            Y = Ypre;
                        }
                    }
                }//draw for channels
                else
                {
                    // Outputs are numbered from 1; only ConnectedData items whose Channel equals i
                    // shape curve i, so an output without items still gets a flat 0 dB path and
                    // keeps its colour slot.
                    for (int i = 1; i <= this.outputs; i++)    // i is output number
                    {
                        //create a new path for every channel
                        GraphicsPath p = new GraphicsPath();
                        this.pathList.Add(p);

                        //start with coords at origin to initiate drawing process
                        X = 0;
                        Y = 0;

                        for (logf = 10; logf < 20000; logf = 1.03 * logf)	// logf: logarithmic frequency
                        {
                            //first reset the output value of A(X)-Target to neutral
                            L = 1;

                            //now calculate the values of all filters (one for each channel)
                            //and multiply them, thus achieving the overall filtercurve of all
                            //filters for the current channel

                            foreach (DataType dt in ConnectedData)
                            {
                                if ((dt.Channel == i) || isGroup)
                                {
                                    if ((dt is Filter) && ((Filter)dt).On && (((Filter)dt).Gain != 0))
                                    {
                                        s = Math.Pow(logf / ((Filter)dt).Freq, 2);

                                        Aa_x = Math.Pow((s - 1), 2);
                                        Ab_x = Math.Pow(((Filter)dt).Q / 2, 2);
                                        A_x = Math.Pow(10, ((Filter)dt).Gain / 40);

                                        L *= ((Aa_x + s *
                                            A_x / Ab_x) / (Aa_x + s / A_x / Ab_x));

                                    }

                                    if (dt is Xover)
                                    {
                                        Xover x = (Xover)dt;

                                        if (x.On)
                                        {
                                            s = Math.Pow(logf / x.Frequency, 2);
                                            if (x.Type == XoverType.LinkwitzRiley)
                                            {
                                                L *= Math.Pow(s, 2) /
                                                (Math.Pow(s, 2) + 1);
                                            }
                                            if (x.Type == XoverType.Butterworth)
                                            {
                                                L *= 1 / (Math.Pow(s, 2) + 1);
                                            }
                                        }
                                    }
                                }
                            }

                            // Same dB conversion, pixel mapping and line joining as in the group
                            // branch.
                            L = 20 * Math.Log10(L);

                            //save new position of line, scale by width and height of window
                            Xpre = (float)(((Math.Log10(logf) - logf0) / (logf1 - logf0)) * width);
                            Ypre = height - ((float)(height * (L - gainMin) / (gainMax - gainMin)));

                            //add points on path if it is not the first iteration
                            if (X > 0)
                            {
                                p.AddLine(X, Y, Xpre, Ypre);
                            }

                            //last values for next iteration of loop
                            X = Xpre;
                            Y = Ypre;

                        }
                    }
                }
                //draw calculated graph on buffer
                renderGraph();
            }

            //draw buffer on graphics
            g.DrawImage(graphics_buffer, dimensions);

            // The font is created and disposed on every Render; names are drawn after the bitmap
            // copy so they appear on top of the curves.
            Font font = new System.Drawing.Font("Microsoft Sans Serif", 9, FontStyle.Regular, GraphicsUnit.Pixel, 0);

            // Names sit at x 66 in rows 13 pixels apart starting at y 40; with 6 or 8 outputs the
            // later channels start a second block at y 146. Channel n is drawn with lineBrush[n -
            // 1].
            if (channelNames.Count != 0)
            {
                // With one output only channel 1's name is shown; any output count other than 1,
                // 2, 4, 6 or 8 shows no names at all.
                if ((outputs == 1) && channelNames.ContainsKey(1))
                {
                    g.DrawString(channelNames[1].Name, font, lineBrush[0], 66, 40);
                }
                else if (outputs == 2)
                {
                    if (channelNames.ContainsKey(1))
                    {
                        g.DrawString(channelNames[1].Name, font, lineBrush[0], 66, 40);
                    }
                    if (channelNames.ContainsKey(2))
                    {
                        g.DrawString(channelNames[2].Name, font, lineBrush[1], 66, 53);
                    }
                }
                else if (outputs == 4)
                {
                    if (channelNames.ContainsKey(1))
                    {
                        g.DrawString(channelNames[1].Name, font, lineBrush[0], 66, 40);
                    }
                    if (channelNames.ContainsKey(2))
                    {
                        g.DrawString(channelNames[2].Name, font, lineBrush[1], 66, 53);
                    }
                    if (channelNames.ContainsKey(3))
                    {
                        g.DrawString(channelNames[3].Name, font, lineBrush[2], 66, 66);
                    }
                    if (channelNames.ContainsKey(4))
                    {
                        g.DrawString(channelNames[4].Name, font, lineBrush[3], 66, 79);
                    }
                }
                else if (outputs == 6)
                {
                    if (channelNames.ContainsKey(1))
                    {
                        g.DrawString(channelNames[1].Name, font, lineBrush[0], 66, 40);
                    }
                    if (channelNames.ContainsKey(2))
                    {
                        g.DrawString(channelNames[2].Name, font, lineBrush[1], 66, 53);
                    }
                    if (channelNames.ContainsKey(3))
                    {
                        g.DrawString(channelNames[3].Name, font, lineBrush[2], 66, 66);
                    }
                    if (channelNames.ContainsKey(4))
                    {
                        g.DrawString(channelNames[4].Name, font, lineBrush[3], 66, 146);
                    }
                    if (channelNames.ContainsKey(5))
                    {
                        g.DrawString(channelNames[5].Name, font, lineBrush[4], 66, 159);
                    }
                    if (channelNames.ContainsKey(6))
                    {
                        g.DrawString(channelNames[6].Name, font, lineBrush[5], 66, 172);
                    }
                }
                else if (outputs == 8)
                {
                    if (channelNames.ContainsKey(1))
                    {
                        g.DrawString(channelNames[1].Name, font, lineBrush[0], 66, 40);
                    }
                    if (channelNames.ContainsKey(2))
                    {
                        g.DrawString(channelNames[2].Name, font, lineBrush[1], 66, 53);
                    }
                    if (channelNames.ContainsKey(3))
                    {
                        g.DrawString(channelNames[3].Name, font, lineBrush[2], 66, 66);
                    }
                    if (channelNames.ContainsKey(4))
                    {
                        g.DrawString(channelNames[4].Name, font, lineBrush[3], 66, 79);
                    }
                    if (channelNames.ContainsKey(5))
                    {
                        g.DrawString(channelNames[5].Name, font, lineBrush[4], 66, 146);
                    }
                    if (channelNames.ContainsKey(6))
                    {
                        g.DrawString(channelNames[6].Name, font, lineBrush[5], 66, 159);
                    }
                    if (channelNames.ContainsKey(7))
                    {
                        g.DrawString(channelNames[7].Name, font, lineBrush[6], 66, 172);
                    }
                    if (channelNames.ContainsKey(8))
                    {
                        g.DrawString(channelNames[8].Name, font, lineBrush[7], 66, 185);
                    }
                }
            }
            font.Dispose();
        }

        // only called on first render() cycle, calcuates path for grid (static element)
        private void initializeGridPath()
        {
            // Each grid line is added as its own figure so no connecting segments appear between
            // lines; labels go into a separate path so they can be drawn with a different brush.
            grid = new GraphicsPath();
            text = new GraphicsPath();

            double logf0 = Math.Log10(10d);
            double logf1 = Math.Log10(20000d);
            float stroke = 2;

            float borderwidth = 0;
            float borderheight = 0;

            float X = (float)Width - 1;
            float Y = (float)Height - 1;

            float x0 = 0;
            float x1 = X;
            float y2 = 0;
            float y3 = 0;

            Font font = new System.Drawing.Font("Microsoft Sans Serif", 9, FontStyle.Regular, GraphicsUnit.Pixel, 0);

            // Horizontal lines every 2 dB for i = 0..13, i.e. -12 to +14 dB; the +14 line maps to
            // a negative Y, above the top edge.
            for (int i = 0; i < 14; i++)
            {
                y2 = gainMin + (i * stroke);
                y2 = Y - Y * (y2 - gainMin) / (gainMax - gainMin);
                grid.StartFigure();
                grid.AddLine(x0, y2, x1, y2);
                grid.CloseFigure();
                // Labels only for i = 1..11, i.e. -10 to +10 dB; i above 6 gets a "+" prefix, so 0
                // has no sign while +2 to +10 do.
                if ((i > 0) && (i < 12))
                {
                    String text_string = Convert.ToString(Math.Round(gainMin + (i * stroke)));
                    if (i > 6)
                    {
                        text_string = "+" + text_string;
                    }
                    text.StartFigure();
                    // AddString stores glyph outlines, placed 8 pixels from the left edge and 5
                    // pixels above their line; renderGraph strokes them with a 1-pixel pen rather
                    // than filling them.
                    text.AddString(text_string, font.FontFamily, (int)FontStyle.Regular, font.Size, new Point((int)Math.Round(x0 + 8f), (int)Math.Round(y2 - 5f)), StringFormat.GenericDefault);
                    text.CloseFigure();
                }
            }

            y2 = borderheight;
            y3 = borderheight + Y;


            // Vertical lines at f = (j + 1) * 10^i: 10 to 100 Hz in steps of 10, 100 to 1000 in
            // steps of 100, 1000 to 10000 in steps of 1000; 100 and 1000 are each added twice.
            for (int i = 1; i < 4; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    double f = Math.Pow(10, i) + j * Math.Pow(10, i);

                    x0 = (float)((Math.Log10(f) - logf0) / (logf1 - logf0) * X + borderwidth);
                    grid.StartFigure();
                    grid.AddLine(x0, y2, x0, y3);
                    grid.CloseFigure();

                    // j of 1, 4 and 9 gives labels at 2, 5 and 10 times the decade start: 20, 50,
                    // 100, 200, 500, 1k, 2k, 5k and 10k.
                    if ((j == 9) || (j == 1) || (j == 4))
                    {
                        String text_string = "";
                        // Values of 1000 and up are shown in thousands with a "k" suffix, e.g.
                        // 2000 becomes "2k".
                        if (f > 999)
                        {
                            text_string = Convert.ToString(Math.Round(f / 1000)) + "k";
                        }
                        else
                        {
                            text_string = Convert.ToString(Math.Round(f));
                        }
                        text.StartFigure();
                        // Frequency labels sit 10 pixels above the bottom edge, shifted 5 pixels
                        // left of their line.
                        text.AddString(text_string, font.FontFamily, (int)FontStyle.Regular, font.Size, new Point((int)Math.Round(x0 - 5f), (int)Math.Round(y2 + Y - 10f)), StringFormat.GenericDefault);
                        text.CloseFigure();
                    }
                }
            }

            // The closing line at 20 kHz equals the upper axis end and so lands at X, the right
            // edge.
            x0 = 20000;
            x0 = (float)((Math.Log10(x0) - logf0) / (logf1 - logf0) * X + borderwidth);
            grid.StartFigure();
            grid.AddLine(x0, y2, x0, y3);
            grid.CloseFigure();
        }

        //renders the new path on graphics buffer
        private void renderGraph()
        {
            // Brushes created here are disposed at the end of the method; the field brushes are
            // reused across calls.
            SolidBrush gridBrush = new System.Drawing.SolidBrush(Color.FromArgb(60, 150, 150, 150));

            SolidBrush textBrush = new System.Drawing.SolidBrush(Color.FromArgb(200, 150, 150, 150));

            ImageAttributes imageAttrib = new System.Drawing.Imaging.ImageAttributes();

            //render new graph, an additional buffer is used in order to avoid everything being redrawn at once
            if (graphics_buffer == null)
            {
                // The bitmap is created once with the size at that moment; later calls draw into
                // the same bitmap.
                graphics_buffer = new Bitmap(this.Width, this.Height, PixelFormat.Format32bppArgb);
            }

            Graphics graph_g = Graphics.FromImage(graphics_buffer);
            // Clearing to transparent black removes the previous curves; pixels left untouched
            // stay transparent when Render copies the bitmap onto the target.
            graph_g.Clear(Color.FromArgb(0x00000000));

            Rectangle r = new System.Drawing.Rectangle(0, 0, this.Width, this.Height);


            // The grid is drawn before anti-aliasing is switched on, so its 1-pixel lines stay
            // unsmoothed while curves and label outlines are smoothed.
            using (Pen pen = new Pen(gridBrush, 1))
                graph_g.DrawPath(pen, this.grid);

            graph_g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            int j = 0;

            //draw lines onto buffers
            if (isGroup)
            {
                // Every group curve but the last uses shadowBrush; the last path, from the last
                // list passed to ConnectDataList, uses brush.
                Brush tempBrush = shadowBrush;
                for (j = 0; j < pathList.Count; j++)
                {
                    //main color only on last line
                    if (j + 1 == pathList.Count)
                    {
                        tempBrush = brush;
                    }

                    using (Pen pen = new Pen(tempBrush, 2))
                        graph_g.DrawPath(pen, pathList[j]);
                }
            }
            else
            {
                // Path k uses lineBrush[k]; j stops growing at 7, so every path past the eighth
                // reuses lineBrush[7].
                foreach (GraphicsPath g in this.pathList)
                {
                    using (Pen pen = new Pen(lineBrush[j], 2))
                        graph_g.DrawPath(pen, g);
                    if (j < 7)
                    {
                        j++;
                    }
                }
            }

            // text: outtside of border
            using (Pen pen = new Pen(textBrush, 1))
                graph_g.DrawPath(pen, this.text);

            graph_g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;


            graph_g.ResetTransform();
            graph_g.Dispose();
            imageAttrib.Dispose();
            gridBrush.Dispose();
            textBrush.Dispose();

        }
    }
}
