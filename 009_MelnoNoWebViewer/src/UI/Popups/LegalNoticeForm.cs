/*
 * Dialog that shows a legal notice as HTML: callers assign the write-only LegalNotice, whose
 * string goes unchanged into the Content of the HtmlControl that the designer part lays out.
 */
using System.Windows.Forms;
using Shared.UI.Forms;

namespace MelnoNo.WebViewer.UI.Popups
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class LegalNoticeForm : TemplateDialogForm
    {
        #region Constructor

        public LegalNoticeForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        public string LegalNotice
        {
            set
            {
                _htmlLicense.Content = value;
            }
        }

        #endregion
    }
}
