using System.Drawing;
using System.Windows.Forms;

namespace Shared.UI.Forms
{
    /// <summary>
    /// Asks for one line of text: a prompt, a text box with the initial text, OK and Cancel. The
    /// window opens beside the given control (for example the context menu it was chosen from).
    /// </summary>
    public class TextboxInputForm : Form
    {
        private readonly TextBox _text;

        public TextboxInputForm(string strText, string strPrompt, Control ctrlNear)
        {
            Text = strPrompt;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(300, 90);
            if (ctrlNear != null)
            {
                StartPosition = FormStartPosition.Manual;
                Location = ctrlNear.PointToScreen(Point.Empty);
            }
            else
            {
                StartPosition = FormStartPosition.CenterParent;
            }
            Controls.Add(new Label { Text = strPrompt, Location = new Point(10, 10), AutoSize = true });
            _text = new TextBox { Text = strText ?? string.Empty, Location = new Point(10, 30), Size = new Size(280, 22) };
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(134, 60), Size = new Size(75, 24) };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(215, 60), Size = new Size(75, 24) };
            Controls.AddRange(new Control[] { _text, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>The text as entered, without leading and trailing blanks.</summary>
        public string InputText
        {
            get { return _text.Text.Trim(); }
        }
    }
}
