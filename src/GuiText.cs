/*
 * A text label that turns data events from connected items into a display string and draws it,
 * shortening it with an ellipsis when it is too wide. Each connected item's NewData calls changed,
 * which checks the sender's type and writes Text. For a Controls sender, TextType chooses
 * temperature, input contact or voltage, and SetIndex picks the contact. Render measures the
 * string against Width and removes characters from the end until the string plus "..." fits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using Calderix.Communication.Types;

namespace Calderix.GUI
{
    public sealed class GuiText : GuiElementBase
    {
        /// <summary>
        /// Read only when the sender is Controls; other senders ignore it.
        /// </summary>
        public GuiTextType TextType;
        private Font font;

        private String text;
        public String Text
        {
            get { return this.text; }
            set
            {
                text = value;
                update = true;
            }
        }

        private Color color;
        public Color TextColor
        {
            get { return this.color; }
            set
            {
                color = value;
                update = true;
            }
        }

        /// <summary>
        /// A 1-based input contact number, used only for InputContact text; values outside 1 to 8
        /// show Error.
        /// </summary>
        private int index;
        public void SetIndex(int index)
        {
            this.index = index;
        }

        /// <summary>
        /// initProvider gives this fixed decimal and sign characters, so the Volume gain text is
        /// formatted the same in every culture.
        /// </summary>
        private System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();

        /// <summary>
        /// Width is 60 in all three constructors; height is 12 here and 20 in the other two.
        /// </summary>
        public GuiText(String text)
        {
            this.text = text;
            this.color = CalderixColors.TextWindow;
            this.font = new Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
            this.Width = 60;
            this.Height = 12;
            this.initProvider();
        }

        public GuiText(String text, Color color)
        {
            this.text = text;
            this.color = color;
            this.font = new Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
            this.Width = 60;
            this.Height = 20;
            this.initProvider();
        }

        public GuiText(String text, Color color, Font font)
        {
            this.text = text;
            this.color = color;
            this.font = font;
            this.Width = 60;
            this.Height = 20;
            this.initProvider();
        }

        /// <summary>
        /// Subscribes changed to each entry's NewData in list order; a null list does nothing, and
        /// connecting an item twice subscribes it twice.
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

        public void ConnectData(DataType data)
        {
            if (data != null)
            {
                ConnectedData.Add(data);

                data.NewData += changed;
            }
        }

        /// <summary>
        /// Each type test is separate, not else-if, so a sender matching several types is handled
        /// by each in turn and the last match sets Text. Types not listed leave Text unchanged.
        /// </summary>
        protected override void changed(object sender, EventArgs e)
        {
            if (sender is Controls)
            {
                if (TextType == GuiTextType.Temperature)
                {
                    // A local provider shadows the field and sets only the '.' separator; e.g.
                    // 23.46 formats as 23.5 with "0.0".
                    System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
                    provider.NumberDecimalSeparator = ".";

                    if (((Controls)sender).TemperatureValid)
                    {
                        this.Text = "Temperature: " + ((Controls)sender).Temperature.ToString("0.0", provider) + "°C";
                    }
                    else
                    {
                        this.Text = "Temperature: n/a";
                    }
                }
                else if (TextType == GuiTextType.InputContact)
                {
                    // The index is 1-based, so contact 1 reads InputStatArray[0]; true shows
                    // closed.
                    if (index >= 1 && index <= 8)
                    {
                        if (((Controls)sender).InputStatArray[index - 1] == true)
                        {
                            this.Text = "Input contact " + index.ToString() + ": closed";
                        }
                        else
                        {
                            this.Text = "Input contact " + index.ToString() + ": open";
                        }
                    }
                    else
                    {
                        this.Text = "Error";
                    }
                }
                else if (TextType == GuiTextType.Voltage)
                {
                    int voltage = ((Controls)sender).Voltage;
                    // Only 0 to 127 are shown in volts; e.g. 130 or -1 gives Voltage: n/a.
                    if ((voltage >= 0) && (voltage < 128))
                    {
                        this.Text = string.Format("Voltage: {0} V", voltage);
                    }
                    else
                    {
                        this.Text = "Voltage: n/a";
                    }
                }

            }
            if (sender is OperatingTime)
            {
                this.Text = "Operating time: " + ((OperatingTime)sender).GetOperatingTimeString();
            }
            if (sender is SpeakerPresetName)
            {
                this.Text = "Channel " + ((SpeakerPresetName)sender).Channel.ToString() + ": " + ((SpeakerPresetName)sender).Name;
            }
            if (sender is CurrentSpeakerPresetName)
            {
                this.Text = string.Format("Channel {0}: {1}", ((CurrentSpeakerPresetName)sender).Channel, ((CurrentSpeakerPresetName)sender).ToString());
            }
            if (sender is CurrentAmplifierPreset)
            {
                this.Text = "Channel " + ((CurrentAmplifierPreset)sender).Channel.ToString() + ": " + ((CurrentAmplifierPreset)sender).Name;
            }
            if (sender is CurrentPresetName)
            {
                this.Text = "Preset " + ((CurrentPresetName)sender).Nr.ToString() + " - " + ((CurrentPresetName)sender).Name;
            }
            if (sender is ChannelName)
            {
                this.Text = ((ChannelName)sender).Name;
            }
            if (sender is JalsatiaAmpTemperature)
            {
                this.Text = "Temperature: Ch1 " + ((JalsatiaAmpTemperature)sender).TempCh1.ToString() + "°C    Ch2 " + ((JalsatiaAmpTemperature)sender).TempCh2.ToString() + "°C";
            }
            // Text is built in steps through the setter; ImpCh1 is followed by two spaces, and
            // each n/a by four.
            if (sender is BitterAmpLoadImpedance)
            {
                BitterAmpLoadImpedance lpi = (BitterAmpLoadImpedance)sender;
                this.Text = "Load impedance: Ch1 ";
                if (lpi.ValidCh1)
                {
                    this.Text += lpi.ImpCh1.ToString() + "  ";
                }
                else
                {
                    this.Text += "n/a    ";
                }
                this.Text += "Ch2 ";
                if (lpi.ValidCh2)
                {
                    this.Text += lpi.ImpCh2.ToString();
                }
                else
                {
                    this.Text += "n/a    ";
                }
            }
            if (sender is DeviceStatusDataType)
            {
                this.Text = "Calderix-Net: ";
                if (((DeviceStatusDataType)sender).GetStatusId() == 0)
                {
                    this.Text += "Online";
                }
                else if (((DeviceStatusDataType)sender).GetStatusId() == 1)
                {
                    this.Text += "Wait...";
                }
                else if (((DeviceStatusDataType)sender).GetStatusId() == 2)
                {
                    this.Text += "Offline";
                }
                else
                {
                    this.Text += "n/a";
                }
            }
            if (sender is Volume)
            {
                // Only a positive gain gets an explicit plus; e.g. 3 gives "+3.0 dB ", 0 gives
                // "0.0 dB " and -2.5 gives "-2.5 dB ", each with a trailing space.
                if (((Volume)sender).Gain > 0)
                {
                    this.Text = "+" + ((Volume)sender).Gain.ToString("0.0", provider) + " dB ";
                }
                else
                {
                    this.Text = ((Volume)sender).Gain.ToString("0.0", provider) + " dB ";
                }
            }
        }

        /// <summary>
        /// Every constructor calls this; it fixes the decimal separator and the sign characters
        /// used when the Volume gain is formatted.
        /// </summary>
        private void initProvider()
        {
            this.provider.NumberDecimalSeparator = ".";
            this.provider.PositiveSign = "+";
            this.provider.NegativeSign = "-";
        }

        /// <summary>
        /// Text wider than Width loses its last character until text plus "..." measures narrower,
        /// then gets "..." appended. The loop runs at most once per original character, so text
        /// that never fits ends as just "...".
        /// </summary>
        public override void Render(Graphics g, ImageAttributes ia)
        {
            base.Render(g, ia);
            String check = text;
            float textLen = g.MeasureString(check, this.font).Width;
            if (textLen > Width)
            {
                int len = check.Length;
                for (int i = 0; i < len; i++)
                {
                    float textLen2 = g.MeasureString(check + "...", this.font).Width;
                    if (textLen2 < Width)
                    {
                        break;
                    }
                    check = check.Substring(0, check.Length - 1);
                }
                check += "...";
            }
            using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(color))
                g.DrawString(check, this.font, brush, this.X, this.Y);
        }
    }
}
