/*
 * Help dialog showing one orientation image, with all controls built by InitializeComponent.
 */
#region

using System.Runtime.InteropServices;
using Shared.UI.Forms;

#endregion

namespace MelnoNo.DesktopViewer.UI.Tools.Overlays
{
    [ComVisible(false)]
    public partial class OverlayOrientationHelpForm : TemplateDialogForm
    {
        public OverlayOrientationHelpForm()
        {
            // Creates the picture box and applies its resources and help settings.
            InitializeComponent();
        }
    }
}
