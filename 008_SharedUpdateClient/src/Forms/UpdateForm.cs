/*
 * Shows a product's update status and its automatic-update settings, and starts the download of a
 * newer build. A search passes this form to UpdateClient.CheckUpdates as its IUpdateListener. The
 * result comes back through OnUpdateRequestSucceeded or OnUpdateRequestFailed, and both funnel
 * into SetFormTexts, which moves onto the UI thread before touching controls. SetFormTexts stores
 * the download URL in the link label. Clicking the link can add an architecture suffix to the file
 * name, runs DownloadProgressForm, and then closes the form, optionally leaving the downloaded
 * file path in TerminationRequester. When the form is embedded, closing writes the toggle and
 * interval back to the shared UpdateClient settings and saves them.
 */
#region USING DIRECTIVES

using System;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using Shared.ProxyClient;
using Shared.ProxyClient.Forms;
using Shared.UI.Forms;
using Shared.UpdateClient.Client;
using Shared.UpdateClient.XML;
using Shared.UpdateClient.Properties;

using IO = System.IO;
#endregion

namespace Shared.UpdateClient.Forms
{
    public partial class UpdateForm : TemplateDialogForm, IUpdateListener
    {
        #region PROPERTIES

        /// <summary>
        /// Decides whether the proxy button is shown and whether closing the form saves settings;
        /// settings are saved only when this is false.
        /// </summary>
        private readonly bool _bStandalone;
        private readonly bool _bMultiArchitectureMode;
        /// <summary>
        /// When set, a finished download only shows an informational message and closes, so
        /// TerminationRequester stays unset.
        /// </summary>
        private readonly bool _bManualSetupRequired;

        /// <summary>
        /// Stays null unless the user agrees to exit after a download; it then holds the downloaded
        /// file's path, for the caller to read once the form has closed.
        /// </summary>
        public string TerminationRequester { get; private set; }

        /// <summary>
        /// Matches the signature of SetFormTexts so that BeginInvoke can re-enter it on the UI
        /// thread.
        /// </summary>
        private delegate void SetTextDelegate(CompactUpdateResponse msgResponse, Exception e);

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Initializes a new UpdateForm
        /// </summary>
        /// <param name="bStandalone"><c>True</c> if the UpdateForm is used as a standalone application; <c>false</c> if the UpdateForm is part of a parent application</param>
        public UpdateForm(bool bStandalone, string strProductId, bool bWebViewerMode, bool bMultiArchitectureMode, bool bManualSetupRequired = false)
        {
            InitializeComponent();

            // Product
            _lblTitle.Text = this.Text = strProductId + " " + Text;

            if (bWebViewerMode)
                this.TopMost = true;

            _bStandalone = bStandalone;
            _bMultiArchitectureMode = bMultiArchitectureMode;
            _bManualSetupRequired = bManualSetupRequired;

            m_checkAuto.Enabled = true;
            m_btnProxy.Visible = _bStandalone;

            // The chained assignment makes the AutomaticUpdate setting drive both the toggle and
            // the enabled state of the interval controls, the same rule OnAutoUpdateSwitchToggled
            // keeps afterwards.
            m_udInterval.Enabled = m_lblDays.Enabled = m_lblSearch.Enabled = m_checkAuto.IsOn = UpdateClient.Client.UpdateClient.Settings.AutomaticUpdate;
            m_udInterval.Value = UpdateClient.Client.UpdateClient.Settings.UpdateInterval;
            // A LastUpdate equal to default(DateTime) is treated as "never checked" and shows
            // Resources.strNever instead of a date.
            m_lblLastUpdate.Text = (UpdateClient.Client.UpdateClient.Settings.LastUpdate != default(DateTime)) ? UpdateClient.Client.UpdateClient.Settings.LastUpdate.ToLocalTime().ToShortDateString() : Resources.strNever;
        }


        /// <summary>
        /// Initializes a new UpdateForm
        /// </summary>
        /// <param name="bStandalone"><c>True</c> if the UpdateForm is used as a standalone application; <c>false</c> if the UpdateForm is part of a parent application</param>
        /// <param name="msgUpdate">An <see cref="CompactUpdateResponse"/> message from the build server</param>
        public UpdateForm(bool bStandalone, CompactUpdateResponse msgUpdate, string strProductId, bool bWebViewerMode, bool bMultiArchitectureMode, bool bManualSetupRequired = false)
            : this(bStandalone, strProductId, bWebViewerMode, bMultiArchitectureMode, bManualSetupRequired)
        {
            // A non-null response fills in the version text and download link right away; a null
            // one shows the "latest version" text.
            SetFormTexts(msgUpdate, null);
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Sets the texts appropriate to an update or error encountered
        /// </summary>
        /// <param name="msgResponse">An instance of <see cref="CompactUpdateResponse"/></param>
        /// <param name="e">A thrown <see cref="Exception"/></param>
        public void SetFormTexts(CompactUpdateResponse msgResponse, Exception e)
        {
            // The listener callbacks may run off the UI thread; BeginInvoke queues the call
            // without blocking the caller, and the early return keeps controls from being touched
            // on the wrong thread.
            if (InvokeRequired)
            {
                BeginInvoke(new SetTextDelegate(SetFormTexts), new object[] { msgResponse, e });
                return;
            }
            try
            {
                // Re-enables the search button, which OnSearchBtnClick disables while a check is
                // running.
                m_btnSearch.Enabled = true;
                m_lblStatus.Visible = true;

                if (e != null)
                {
                    m_lblProductInfo.Visible = m_lblLink.Visible = false;
                    m_lblStatus.Text = e.Message + Environment.NewLine + Environment.NewLine + Resources.strErrorCheckConnectivity;
                    m_lblStatus.ForeColor = Color.Red;
                }
                else
                {
                    m_lblLastUpdate.Text = UpdateClient.Client.UpdateClient.Settings.LastUpdate.ToLocalTime().ToShortDateString();

                    if (msgResponse != null)
                    {
                        // Replaces the label's first link with one covering the whole label text,
                        // whose LinkData is the download URL that OnDownloadLinkClicked reads
                        // back.
                        m_lblLink.Links.Remove(m_lblLink.Links[0]);
                        m_lblLink.Links.Add(0, m_lblLink.Text.Length, msgResponse.DownloadLink);
                        m_lblProductInfo.Visible = m_lblLink.Visible = true;
                        m_lblStatus.Text = Resources.strNewUpdate;
                        // For example, ProductVersion "2.1" and ProductBuild "345" give "Version:
                        // 2.1, Build 345 (" followed by ReleaseDate and ")".
                        m_lblProductInfo.Text = "Version: " + msgResponse.ProductVersion + ", Build " + msgResponse.ProductBuild + " (" + msgResponse.ReleaseDate + ")";
                    }
                    else
                    {
                        m_lblProductInfo.Visible = m_lblLink.Visible = false;
                        m_lblStatus.Text = Resources.strLatestVersion;
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        #endregion

        #region EVENT HANDLERS

        private void OnAutoUpdateSwitchToggled(object sender, EventArgs e)
        {
            // The handler only copies the toggle state, so several calls for one toggle give the
            // same result.
            m_udInterval.Enabled = m_lblDays.Enabled = m_lblSearch.Enabled = m_checkAuto.IsOn;
        }

        private void OnDownloadLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                var strDownloadLink = e.Link.LinkData.ToString();
                // For a link ending in "Setup.exe" run from an Amd64 entry assembly, the name
                // becomes "Setup_amd64.exe"; an MSIL assembly maps to "Setup_x64.exe".
                if (_bMultiArchitectureMode)
                {
                    var uri = new Uri(strDownloadLink);
                    var fileNameWithoutExtension = IO.Path.GetFileNameWithoutExtension(uri.Segments[uri.Segments.Length - 1]);
                    var extension = IO.Path.GetExtension(uri.Segments[uri.Segments.Length - 1]);

                    var fileArchitecture = AssemblyName
                                        .GetAssemblyName(System.Reflection.Assembly.GetEntryAssembly().Location)
                                        .ProcessorArchitecture
                                        .ToString()
                                        .ToLower();

                    if (fileArchitecture.Equals("msil"))
                        fileArchitecture = "x64";

                    var newFilename = fileNameWithoutExtension + "_" + fileArchitecture + extension;
                    // String.Replace substitutes every occurrence of the last segment's text
                    // anywhere in the URL string.
                    strDownloadLink = strDownloadLink.Replace(uri.Segments[uri.Segments.Length - 1], newFilename);
                }

                var dlg = new DownloadProgressForm(strDownloadLink);

                // Only an OK result continues; any other result leaves this form open.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    if (_bManualSetupRequired)
                    {
                        TemplateMessageBox.ShowDialog(this, Resources.strInformation, Resources.strManualUpdateRequired, SystemIcons.Information, MessageBoxButtons.OK, null, null, true);
                        Close();
                        return;
                    }

                    // With no result value the form simply closes. "Yes" records the file for the
                    // caller, and "No" shows the file path so the user can install it by hand.
                    var dlgResult = TemplateMessageBox.ShowDialog(this, Resources.strNeedToExitTitle, Resources.strNeedToExit, SystemIcons.Question, MessageBoxButtons.YesNo, null, null, true);
                    if (!dlgResult.HasValue)
                    {
                        Close();
                    }
                    else if (dlgResult == DialogResult.Yes)
                    {
                        try
                        {
                            // The path is set before Close so that it is already available to code
                            // that reacts to the form closing.
                            TerminationRequester = dlg.Filename;
                            Close();
                        }
                        catch (Exception)
                        {
                            if (Debugger.IsAttached) { Debugger.Break(); }
                        }
                    }
                    else
                    {
                        TemplateMessageBox.ShowDialog(this, Resources.strInformation, Resources.strManualUpdate + Environment.NewLine + Environment.NewLine + dlg.Filename, null, MessageBoxButtons.OK, null, null, true);
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }


        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            // An embedded form saves the toggle and interval here. The spin edit accepts integers
            // from 1 to 14 only, so Convert.ToInt32 does not drop any fraction.
            if (!_bStandalone)
            {
                UpdateClient.Client.UpdateClient.Settings.AutomaticUpdate = m_checkAuto.IsOn;
                UpdateClient.Client.UpdateClient.Settings.UpdateInterval = Convert.ToInt32(m_udInterval.Value);

                UpdateClient.Client.UpdateClient.SaveSettings();
            }
        }


        public void OnUpdateRequestFailed(Exception e)
        {
            SetFormTexts(null, e);
        }


        public void OnUpdateRequestSucceeded(CompactUpdateResponse response)
        {
            SetFormTexts(response, null);
        }

        private void OnSearchBtnClick(object sender, EventArgs e)
        {
            // Passes this form as the listener for the result; the button stays disabled until
            // SetFormTexts runs.
            UpdateClient.Client.UpdateClient.CheckUpdates(true, this);
            m_btnSearch.Enabled = false;
        }

        private void OnProxyBtnClick(object sender, EventArgs e)
        {
            // The button that opens this modal proxy dialog is visible only in standalone mode.
            var frm = new ProxyForm();
            frm.ShowDialog(this);
        }

        #endregion
    }
}
