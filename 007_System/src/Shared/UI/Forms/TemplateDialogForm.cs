using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Shared.UI.Forms
{
    /// <summary>
    /// Base of the dialogs: a white header strip with a bold title and a description line above
    /// the dialog's own controls, and a help provider that the dialogs fill from their resources.
    /// </summary>
    public class TemplateDialogForm : XtraForm
    {
        public const int HeaderHeight = 60;

        protected PanelControl _pnlHeader;
        protected LabelControl _lblTitle;
        protected LabelControl _lblDescription;
        protected HelpProvider _hlpProvider;

        public TemplateDialogForm()
        {
            _hlpProvider = new HelpProvider();
            _pnlHeader = new PanelControl
            {
                Name = "_pnlHeader",
                Dock = DockStyle.Top,
                Height = HeaderHeight,
                BackColor = Color.White,
                BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple
            };
            _lblTitle = new LabelControl { Name = "_lblTitle", Location = new Point(12, 8) };
            _lblTitle.Font = new Font(_lblTitle.Font, FontStyle.Bold);
            _lblDescription = new LabelControl { Name = "_lblDescription", Location = new Point(24, 32) };
            _pnlHeader.Controls.Add(_lblTitle);
            _pnlHeader.Controls.Add(_lblDescription);
            Controls.Add(_pnlHeader);

            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
        }

        /// <summary>The description line of the header.</summary>
        public string Description
        {
            get { return _lblDescription.Text; }
            set { _lblDescription.Text = value; }
        }
    }
}
