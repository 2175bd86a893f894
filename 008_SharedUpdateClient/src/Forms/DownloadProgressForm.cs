/*
 * Downloads one file from a URL to a path the user picks, with a progress bar. When the form is
 * shown, a WebClient copies its proxy and credentials from the request that ProxySettings builds
 * for the URL. A save dialog then proposes the URL's last path segment as the name, and the
 * download starts asynchronously. Progress and completion events are marshalled back to the UI
 * thread. Completion sets DialogResult to OK, or to Cancel on error, and Filename keeps the chosen
 * path for the caller.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;

namespace Shared.UpdateClient.Forms
{
    public partial class DownloadProgressForm : TemplateDialogForm
    {
        private readonly string _strUrl;
        public string Filename { get; private set; }

        private WebClient _client;

        public DownloadProgressForm(string strUrl)
        {
            InitializeComponent();
            _strUrl = strUrl;
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            try
            {
                _client = new WebClient();
                _client.DownloadProgressChanged += OnDownloadProgressChanged;
                _client.DownloadFileCompleted += OnDownloadFileCompleted;

                // The request serves only as a source of proxy and credential settings; it is not
                // sent here.
                WebRequest req = ProxySettings.GetInstance().GetWebRequest(_strUrl);
                _client.Proxy = req.Proxy;
                _client.Credentials = req.Credentials;
                _client.UseDefaultCredentials = req.UseDefaultCredentials;

                var dlg = new SaveFileDialog {FileName = Path.GetFileName(_strUrl)};
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    Filename = dlg.FileName;
                    if (File.Exists(dlg.FileName)) File.Delete(dlg.FileName);
                    // The marquee runs until the first nonzero percentage arrives. If the server
                    // reports no length, the percentage stays 0 and the marquee keeps running.
                    _prgDownload.Style = ProgressBarStyle.Marquee;
                    _client.DownloadFileAsync(new Uri(_strUrl), dlg.FileName);
                }
                else
                {
                    // Cancelling the save dialog closes the form without downloading.
                    DialogResult = DialogResult.Cancel;
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            _prgDownload.Minimum = 0;
            _prgDownload.Maximum = 100;
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // WebClient may raise this event off the UI thread. BeginInvoke reruns the handler on
            // the thread that owns the bar, without blocking the caller.
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => OnDownloadProgressChanged(sender, e)));
            }
            else
            {
                if (e.ProgressPercentage > 0)
                {
                    if (_prgDownload.Style != ProgressBarStyle.Continuous)
                    {
                        _prgDownload.Style = ProgressBarStyle.Continuous;
                    }
                    _prgDownload.Value = e.ProgressPercentage;
                }
            }
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => OnDownloadFileCompleted(sender, e)));
            }
            else
            {
                // A failed download reports through e.Error. The exception text is shown, followed
                // by the strDownloadFromWeb resource text.
                if (e.Error != null)
                {
                    TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, e.Error + Environment.NewLine + Environment.NewLine + Properties.Resources.strDownloadFromWeb, null, MessageBoxButtons.OK, null, null, true);
                    DialogResult = DialogResult.Cancel;
                }
                else
                {
                    DialogResult = DialogResult.OK;
                }
            }
        }
    }
}
