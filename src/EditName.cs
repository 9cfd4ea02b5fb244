/*
 * Builds a modal rename dialog whose text box starts with the given name and whose OK and Cancel
 * buttons set the dialog result, with Enter and Escape mapped to them through AcceptButton and
 * CancelButton. The caller reads NewName once ShowDialog returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Calderix.GUI
{
    /// <summary>
    /// Rename dialog: a text box holding the name, OK and Cancel. ShowDialog gives OK only on OK.
    /// </summary>
    public class EditName : Form
    {
        private TextBox textBox;

        public EditName(string name, Dict dict)
        {
            // A null Dict falls back to a fixed English title; with a Dict, id 180 must be in the
            // language file or Get throws KeyNotFoundException.
            Text = dict != null ? dict.Get(180) : "Rename";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(260, 70);

            textBox = new TextBox();
            textBox.Text = name;
            textBox.SetBounds(10, 10, 240, 20);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(94, 40, 75, 23);

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(175, 40, 75, 23);

            Controls.Add(textBox);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Reads the text box when called, so it holds whatever was typed whether the dialog ended
        /// with OK or Cancel.
        /// </summary>
        public string NewName
        {
            get { return textBox.Text; }
        }
    }
}
