/*
 * Keeps the recorder service's route and waypoint overlays in step with this tool window. Both
 * handlers turn the overlays off when the window is hidden, otherwise copy the two checkbox
 * states, and log and show any error rather than letting it escape the event.
 */
using System;
using System.Windows.Forms;
using MelnoNo.DesktopRuntime.Services;
using MelnoNo.DesktopViewer.Properties;
using log4net;
using Shared.UI.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.Recorder
{
    internal partial class RecorderForm : TemplateToolWindow
    {
        private void OnDockStateChanged(object sender, EventArgs e)
        {
            try
            {
                // Events can arrive before the service is assigned, and nothing is pushed until it
                // is.
                if (_svcRecorder == null)
                    return;

                switch (DockState)
                {
                    // Hidden and Unknown mean the window is not shown, so both overlays are forced
                    // off whatever the checkboxes say.
                    case WeifenLuo.WinFormsUI.Docking.DockState.Hidden:
                    case WeifenLuo.WinFormsUI.Docking.DockState.Unknown:
                        _svcRecorder.ShowRoute = false;
                        _svcRecorder.ShowWaypoints = false;
                        break;
                    default:
                        _svcRecorder.ShowRoute = _cbDisplayRoute.Checked;
                        _svcRecorder.ShowWaypoints = _cbDisplayWaypoints.Checked;
                        break;
                }
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
        }
        
        private void OnFormVisibleChanged(object sender, EventArgs e)
        {
            try
            {
                if (_svcRecorder == null)
                    return;

                // Example: with the route box checked and the window invisible, ShowRoute becomes
                // false; when the window is visible again it becomes true.
                _svcRecorder.ShowRoute = _cbDisplayRoute.Checked && Visible;
                _svcRecorder.ShowWaypoints = _cbDisplayWaypoints.Checked && Visible;
            }
            catch (Exception exception)
            {
                LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exception, true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; the service is left undisposed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
