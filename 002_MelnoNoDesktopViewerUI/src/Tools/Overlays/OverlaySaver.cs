/*
 * Writes every overlay prototype's user overlays to .cco files in one directory. The directory is
 * either given at construction (a project save) or picked in a folder dialog. Save may show the
 * folder dialog first; then, if overlays exist, a background thread writes the files while a modal
 * marquee progress form blocks the parent. The worker closes the form and posts the outcome back
 * to the parent's UI thread, which shows an error or a success message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Resources;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.BasicRuntime.Services;
using Shared.Classes;
using Shared.UI.Forms;
using log4net;

namespace MelnoNo.DesktopViewer.UI.Tools.Overlays
{
    [ComVisible(false)]
    public class OverlaySaver
    {
        #region Members

        private readonly OverlayService _svcOverlays;
        private Thread _threadSaving;
        private string _strButtonText;
        private string _textDirectory;
        private bool _bSavingProject;
        private Control _parent;
        private bool _bSaved;

        #endregion Members

        #region Properties
        public DialogResult DialogResult { get; private set; }
        #endregion Properties

        public OverlaySaver(Control parent, OverlayService svcOverlays, string textDirectory)
        {
            _parent = parent;
            _svcOverlays = svcOverlays;
            _textDirectory = textDirectory;
            // A non-null directory marks a project save, which skips the success message.
            _bSavingProject = _textDirectory != null;
            // Starts as OK, so Save goes ahead unless the folder dialog sets Cancel.
            DialogResult = DialogResult.OK;
        }

        public DialogResult Save()
        {
            if (_textDirectory == null)
            {
                this.OnBrowseBtnClick(_parent, EventArgs.Empty);
            }

            // Cancelling the folder dialog returns here before any file is written.
            if (DialogResult != DialogResult.OK)
            {
                return DialogResult;
            }

            this.OnSaveBtnClick(_parent, EventArgs.Empty);
            return DialogResult;
        }

        #region Helper Methods

        private void OverlaySavingMethod(object o)
        {
            ProgressForm pf = (ProgressForm)o;
            Exception exSaving = null;

            try
            {

                foreach (KeyValuePair<OverlayPrototype, IList<Overlay>> pair in _svcOverlays.Overlays)
                {
                    // The prototype name gets ".cco" appended, and invalid filename characters
                    // become '_'; for example, "Grid" gives "Grid.cco".
                    string filename = Shared.Classes.Tools.MakeValidFilename(pair.Key.Name + ".cco", '_');
                    string strFilePath = Path.Combine(_textDirectory, filename);
                    _svcOverlays.SaveUserCco(pair.Key, strFilePath);
                }
            }
            catch (Exception ex)
            {
                exSaving = ex;
                // An exception ends the loop, and files written before it stay on disk.
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
            finally
            {
                // Cleared before the form closes; OnFormClosing treats a non-null thread as a save
                // still running.
                _threadSaving = null;
                pf.Close();
                // This runs on the worker thread, so the result handling is posted to the parent's
                // UI thread.
                _parent.BeginInvoke(new FuncIn<Exception>(OnSavingProcessFinished), exSaving);
            }

        }

        private void OnSavingProcessFinished(Exception ex)
        {
            _bSaved = ex != null;

            if (ex != null)
            {
                TemplateMessageBox.ShowDialog(_parent, Resources.strError, ex, true);
                return;
            }

            if (!_bSavingProject)
            {
                TemplateMessageBox.ShowDialog(_parent, Resources.strSuccess, Resources.strOverlaysSavedCustom, SystemIcons.Information, MessageBoxButtons.OK, (TemplateMessageBox.OnMessageBoxClosed)null, (string[])null, true);
            }

        }

        #endregion Helper Methods

        #region Control Events
        private void OnSaveBtnClick(object sender, EventArgs e)
        {
            _strButtonText = Resources.strPleaseWait;

            // With no overlays, no thread or progress form is created, and Save returns OK with
            // nothing written.
            if (_svcOverlays.Overlays.Count > 0)
            {
                this._threadSaving = new Thread(OverlaySavingMethod);
                this._threadSaving.Name = "OverlaySavingMethod (" + Thread.CurrentThread.ManagedThreadId.ToString() + ")";
                ProgressForm pf = new ProgressForm(_strButtonText, ProgressBarStyle.Marquee, false);
                pf.ClosingThread = this._threadSaving;
                _threadSaving.Start(pf);
                // Blocks the caller until the worker closes the form.
                pf.ShowDialog(this._parent);
            }

        }

        private void OnBrowseBtnClick(object sender, EventArgs e)
        {
            FolderSelectDialog fsd = new FolderSelectDialog();
            fsd.ShowNewFolderButton = true;
            if (fsd.ShowDialog(_parent) == DialogResult.OK)
            {
                // The chosen folder becomes the save target, and DialogResult stays OK.
                _textDirectory = fsd.SelectedPath;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while the worker is still saving.
            e.Cancel = _threadSaving != null;
        }

        #endregion Control Events
    }
}
