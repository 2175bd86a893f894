using System.Drawing;
using System.Windows.Forms;

namespace Shared.UI.Forms
{
    /// <summary>
    /// Shows a program's name, version and build, copyright, company and description; a double click
    /// on the name raises OnProductDoubleClick.
    /// </summary>
    public class AboutForm : Form
    {
        /// <summary>Raised when the product name is double-clicked.</summary>
        public event System.EventHandler OnProductDoubleClick;

        public AboutForm(string strProduct, string strVersion, string strCopyright, string strCompany, string strDescription, int iBuild)
        {
            Text = "About " + strProduct;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(380, 220);
            var title = new Label { Text = strProduct, Location = new Point(12, 12), AutoSize = true };
            title.Font = new Font(title.Font.FontFamily, 12f, FontStyle.Bold);
            // Forwards the label's double click with the form as sender; when no handler is
            // attached, nothing happens.
            title.DoubleClick += (s, e) => OnProductDoubleClick?.Invoke(this, e);
            // The three lines are separated by "\n"; the label's 56 px height fits about three
            // lines at the default font.
            var info = new Label
            {
                Text = "Version " + strVersion + " (build " + iBuild + ")\n" + strCopyright + "\n" + strCompany,
                Location = new Point(12, 44),
                Size = new Size(356, 56)
            };
            var description = new TextBox { Text = strDescription, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new Point(12, 104), Size = new Size(356, 72) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(293, 186), Size = new Size(75, 24) };
            Controls.AddRange(new Control[] { title, info, description, ok });
            // OK serves as both accept and cancel button, so Enter and Esc both close the dialog
            // with DialogResult.OK.
            AcceptButton = CancelButton = ok;
        }
    }
}
