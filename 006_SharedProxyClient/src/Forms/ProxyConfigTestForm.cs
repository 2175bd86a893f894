/*
 * Dialog that checks a proxy configuration handed to its constructor by sending one test request
 * and logging each step into the read-only memo. The settings are stored unchanged and passed to
 * ProxySettings.GetInstance().GetTestWebRequest on every click of the test button. The test URL is
 * read from the same singleton when the form opens and written back when the form closes, but only
 * if it parses as a Uri.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Shared.ProxyClient.XML;
using System.Drawing.Drawing2D;
using System.Threading;
using DevExpress.XtraEditors;
using Shared.UI.Forms;

namespace Shared.ProxyClient.Forms
{
    public partial class ProxyConfigTestForm : TemplateDialogForm
    {
        /// <summary>
        /// Readonly copies of the constructor arguments, so every click tests the same
        /// configuration.
        /// </summary>
        private readonly ProxySettings.ProxySettingsType _settingsType;
        private readonly ProxySettings.ProxyAuthenticationType _authenticationType;
        private readonly string _strUser;
        private readonly string _strPassword;
        private readonly bool _bUsePac;
        private readonly string _strPacUrl;
        private readonly bool _bBypassLocal;
        private readonly List<string> _listExcludes;
        private readonly string _strHost;
        private readonly int _iPort;

        public ProxyConfigTestForm(ProxySettings.ProxySettingsType settingsType, ProxySettings.ProxyAuthenticationType authenticationType, string strUser,
            string strPassword, bool bUsePac, string strPacUrl, bool bBypassLocal, List<string> listExcludes, string strHost, int iPort)
        {
            // Must run first, because it creates _textAddress, which is filled in below.
            InitializeComponent();

            _settingsType = settingsType;
            _authenticationType = authenticationType;
            _strUser = strUser;
            _strPassword = strPassword;
            _bUsePac = bUsePac;
            _strPacUrl = strPacUrl;
            _bBypassLocal = bBypassLocal;
            _listExcludes = listExcludes;
            _strHost = strHost;
            _iPort = iPort;

            _textAddress.Text = ProxySettings.GetInstance().TestUrl;
        }

        private void OnTestBtnClick(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(_textAddress.Text))
                {
                    TemplateMessageBox.ShowDialog(this, Properties.Resources.strInputError, Properties.Resources.strProxyTestUrlMissing,
                        SystemIcons.Warning, MessageBoxButtons.OK, null);
                    return;
                }

                // Plain assignment clears the previous run's log; every later line appends with
                // +=.
                _textLog.Text = Properties.Resources.strProxyTestCreatingRequest + Environment.NewLine;
                HttpWebRequest request = ProxySettings.GetInstance().GetTestWebRequest(_textAddress.Text, _settingsType, _authenticationType, _strUser, _strPassword,
                    _bUsePac, _strPacUrl, _bBypassLocal, _listExcludes, _strHost, _iPort);

                _textLog.Text += Properties.Resources.strProxyTestConnectionTest + Environment.NewLine;

                // set timeout
                request.Timeout = 3000;

                // Synchronous call on the UI thread, so the form stays unresponsive for up to the
                // 3000 ms timeout set above.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                _textLog.Text += response.StatusCode.ToString() + Environment.NewLine; ;
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        _textLog.Text += Properties.Resources.strProxyTestSucceeded;
                        break;

                    case HttpStatusCode.ProxyAuthenticationRequired:
                        // With Windows credentials, a proxy that offers the Basic scheme gets an
                        // extra warning before the failure text; ToLower makes the match
                        // case-insensitive, so "Basic realm=x" counts.
                        if (_authenticationType == ProxySettings.ProxyAuthenticationType.WindowsCredentials)
                        {
                            string strHeaderAuth = response.GetResponseHeader("Proxy-Authenticate");
                            if (!string.IsNullOrEmpty(strHeaderAuth) && strHeaderAuth.ToLower().Contains("basic"))
                            {
                                _textLog.Text += Properties.Resources.strProxyBasicAuthWarning;
                            }
                        }

                        _textLog.Text += Properties.Resources.strProxyTestFailed;
                        break;

                    default:
                        _textLog.Text += Properties.Resources.strProxyTestFailed;
                        break;
                }
                // Closing the response releases its connection for later test runs.
                response.Close();
            }
            catch (WebException wex)
            {
                // Failures such as timeouts or name-resolution errors carry no response, so
                // Response is null and only Status and Message are logged.
                if (wex.Response != null)
                {
                    wex.Response.Close();
                }
                _textLog.Text += "Status: " + wex.Status + Environment.NewLine;
                _textLog.Text += wex.Message + Environment.NewLine;
                _textLog.Text += Properties.Resources.strProxyTestFailed;
            }
            catch (Exception ex)
            {
                // Any other error is logged as a failure and also shown in a message box.
                _textLog.Text += Properties.Resources.strProxyTestFailed;
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex);
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // The form never cancels closing, and an empty address leaves the stored test URL as
            // it was.
            if (!string.IsNullOrEmpty(_textAddress.Text))
            {
                try
                {
                    // The Uri is built only as a check: text without a scheme, such as
                    // "host/path", throws, the exception is swallowed, and TestUrl keeps its old
                    // value.
                    Uri uri = new Uri(_textAddress.Text);
                    ProxySettings.GetInstance().TestUrl = _textAddress.Text;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
