/*
 * Drives the whole error-report path. A local FeedbackServer stores submissions in a folder, the
 * shared viewer settings point FeedbackUrl at it, and an error box is opened over a viewer window
 * while a DialogWatcher answers each new form. The watcher clicks the error box's middle button,
 * fills in and sends the feedback form, and records the text of the box that reports the result.
 * It then closes the error box once the feedback form is hidden. Finally the one stored report
 * must name the viewer's product id, version and build.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using DevExpress.XtraEditors;
using MelnoNo.DesktopViewer.UI.Tools.Map;
using Shared.FeedbackClient.Forms;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;
using Stubs.Servers;
using Xunit;

namespace Tests.SharedFeedbackClient
{
    /// <summary>
    /// An error report from the viewer's error box goes to the address of the viewer settings'
    /// FeedbackUrl, naming the viewer's product, version and build.
    /// </summary>
    public class FeedbackAddressSettingTests
    {
        [Fact]
        public void ErrorReportOfTheViewerGoesToTheFeedbackUrlOfTheSettings()
        {
            string strFolder = Ui.NewFolder();
            // The proxy settings file is pointed at a fresh test folder.
            ProxySettings.SettingsFilename = Path.Combine(Ui.NewFolder(), "ProxySettings.xml");
            // The server is created with port 0, and the URL below uses its Port after Start.
            var server = new FeedbackServer(0, strFolder);
            server.Start();
            // The default settings instance is shared, so the finally block resets FeedbackUrl.
            ViewerSettings.GetDefaultInstance().FeedbackUrl = "http://127.0.0.1:" + server.Port + "/Services/FeedbackService.ashx?action=submit";
            string strAnswer = null;
            try
            {
                // a window of the viewer's assembly owns the box, as the viewer's windows do
                using (var owner = new MapToolPropertiesForm(new MapSettings()))
                {
                    owner.Show();
                    TemplateMessageBox errorBox = null;
                    FeedbackForm feedback = null;
                    using (new Ui.DialogWatcher(form =>
                    {
                        var box = form as TemplateMessageBox;
                        // The first box seen is taken as the error box; any later box is the
                        // result message of the send.
                        if (box != null && errorBox == null)
                        {
                            errorBox = box;
                            box.BeginInvoke((MethodInvoker)Ui.Get<SimpleButton>(box, "_btnMiddle").PerformClick);
                            // The click is posted so it runs after the tick handler returns.
                            // Returning false keeps the watcher from closing the error box.
                            return false;
                        }
                        if (box != null)
                        {
                            // The text of the second box is the answer checked at the end, and
                            // returning true lets the watcher close it.
                            strAnswer = box.Text;
                            // the error box closes once the feedback form has closed itself
                            var timer = new Timer { Interval = 100 };
                            // Polls every 100 ms and closes the error box only after the feedback
                            // form is no longer visible, which lets the modal call below return.
                            timer.Tick += delegate
                            {
                                if (feedback.Visible) return;
                                timer.Stop();
                                errorBox.Close();
                            };
                            timer.Start();
                            return true;
                        }
                        feedback = form as FeedbackForm;
                        // Any other window that is not the feedback form is closed by the watcher.
                        if (feedback == null)
                            return true;
                        Ui.Get<TextEdit>(feedback, "m_txtName").Text = "Erika Tester";
                        Ui.Get<TextEdit>(feedback, "m_txtMail").Text = "erika@mail.example.org";
                        Ui.Get<TextEdit>(feedback, "m_txtTagline").Text = "Saving failed";
                        Ui.Get<MemoEdit>(feedback, "m_txtDescription").Text = "The project could not be saved.";
                        var send = Ui.Get<SimpleButton>(feedback, "m_btnSend");
                        // The click is posted and waits, while pumping messages, until the send
                        // button is enabled.
                        feedback.BeginInvoke((MethodInvoker)delegate
                        {
                            Ui.WaitFor(() => send.Enabled);
                            send.PerformClick();
                        });
                        return false;
                    }))
                    {
                        // ShowDialog runs a modal loop in which the watcher's timer keeps ticking,
                        // and it returns once the error box is closed.
                        TemplateMessageBox.ShowDialog(owner, "Error", new IOException("disk full"), true);
                    }
                }
            }
            finally
            {
                ViewerSettings.GetDefaultInstance().FeedbackUrl = null;
                server.Stop();
            }
            Assert.Equal(Ui.Res(typeof(FeedbackForm), "strTransmissionOk"), strAnswer);
            // The server must have stored exactly one file.
            string strStored = File.ReadAllText(Assert.Single(Directory.GetFiles(strFolder)));
            Assert.Contains("<ProductId>CityViewer</ProductId>", strStored);
            Assert.Contains("<ProductVersion>1.0.0</ProductVersion>", strStored);
            Assert.Contains("<ProductBuild>100</ProductBuild>", strStored);
        }
    }
}
