/*
 * Drives the feedback client's forms end to end against a local FeedbackServer stub that stores
 * each accepted message as a file in a fresh folder. OpenDevForm makes the dev form, points its
 * server field at the started stub and fills in the fields, and the send tests click Send and read
 * the one message box that Ui.DialogWatcher records. Whether a file was stored tells a sent report
 * from a refused one. Two later tests cover the last-chance exception handler, which hands an
 * error on through ExceptionForm to a FeedbackForm. One covers ExceptionForm's static memory of
 * the last error, and the last starts the client's Program with the dev switch.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Shared.FeedbackClient;
using Shared.FeedbackClient.Forms;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;
using Stubs.Servers;
using Xunit;

namespace Tests.SharedFeedbackClient
{
    public class FeedbackClientTests
    {
        /// <summary>Opens the dev form with its server field pointing at a replacement feedback server and fills it in.</summary>
        private static FeedbackForm OpenDevForm(FeedbackServer server, string strMail, string strTagline, int iBuild = 1000)
        {
            // Each form gets a proxy settings file in a new folder, set before the form is made,
            // so no settings from another test are picked up.
            ProxySettings.SettingsFilename = Path.Combine(Ui.NewFolder(), "ProxySettings.xml");
            var form = new FeedbackForm("CityViewer", "1.0.0", iBuild, true, true);
            form.Show();
            // server.Port is read here, after the caller has started the server it constructed
            // with port 0.
            Ui.Get<TextEdit>(form, "_textServer").Text = "http://127.0.0.1:" + server.Port + "/Services/FeedbackService.ashx?action=submit";
            Ui.Get<TextEdit>(form, "m_txtName").Text = "Erika Tester";
            Ui.Get<TextEdit>(form, "m_txtMail").Text = strMail;
            Ui.Get<TextEdit>(form, "m_txtTagline").Text = strTagline;
            Ui.Get<MemoEdit>(form, "m_txtDescription").Text = "The viewer stops after loading a model.";
            var send = Ui.Get<SimpleButton>(form, "m_btnSend");
            // The form is returned only once Send is enabled; if the button never enables, the
            // wait ends and the assert fails.
            Assert.True(Ui.WaitFor(() => send.Enabled));
            return form;
        }

        [Fact]
        public void SendPostsTheFeedbackMessageToTheServer()
        {
            string strFolder = Ui.NewFolder();
            var server = new FeedbackServer(0, strFolder);
            server.Start();
            // The watcher is made after the form is open, so Seen holds only what the click brings
            // up; Assert.Single fails if the click shows no box or several.
            using (FeedbackForm form = OpenDevForm(server, "erika@mail.example.org", "Viewer hangs"))
            using (var watcher = new Ui.DialogWatcher())
            {
                Ui.Get<SimpleButton>(form, "m_btnSend").PerformClick();
                var box = Assert.IsType<TemplateMessageBox>(Assert.Single(watcher.Seen));
                Assert.Equal(Ui.Res(typeof(FeedbackForm), "strTransmissionOk"), box.Text);
            }
            server.Stop();
            // The message is read from the single file the stub wrote into its folder; a missing
            // or second file fails Assert.Single.
            string strStored = File.ReadAllText(Assert.Single(Directory.GetFiles(strFolder)));
            Assert.Contains("<SenderMail>erika@mail.example.org</SenderMail>", strStored);
            Assert.Contains("<ProductBuild>1000</ProductBuild>", strStored);
            Assert.Contains("The viewer stops after loading a model.", strStored);

            // name and mail are kept for the next report
            using (var next = new FeedbackForm("CityViewer", "1.0.0", 1000, true))
            {
                Assert.Equal("Erika Tester", Ui.Get<TextEdit>(next, "m_txtName").Text);
                Assert.Equal("erika@mail.example.org", Ui.Get<TextEdit>(next, "m_txtMail").Text);
            }
        }

        [Fact]
        public void SendAcceptsAMailAddressWithALongTopLevelDomain()
        {
            var server = new FeedbackServer(0, Ui.NewFolder());
            server.Start();
            using (FeedbackForm form = OpenDevForm(server, "erika@mail.example.info", "Viewer hangs"))
            using (var watcher = new Ui.DialogWatcher())
            {
                Ui.Get<SimpleButton>(form, "m_btnSend").PerformClick();
                Assert.Equal(Ui.Res(typeof(FeedbackForm), "strTransmissionOk"), Assert.IsType<TemplateMessageBox>(Assert.Single(watcher.Seen)).Text);
            }
            server.Stop();
        }

        [Fact]
        public void SendWithABuildAboveTheMessageRangeShowsTheTransmissionError()
        {
            string strFolder = Ui.NewFolder();
            var server = new FeedbackServer(0, strFolder);
            server.Start();
            // With build 40000 the send shows the transmission error, and the folder checked after
            // Stop stays empty.
            using (FeedbackForm form = OpenDevForm(server, "erika@mail.example.org", "Viewer hangs", 40000))
            using (var watcher = new Ui.DialogWatcher())
            {
                Ui.Get<SimpleButton>(form, "m_btnSend").PerformClick();
                Assert.Equal(Ui.Res(typeof(FeedbackForm), "strTransmissionError"), Assert.IsType<TemplateMessageBox>(Assert.Single(watcher.Seen)).Text);
            }
            server.Stop();
            Assert.Empty(Directory.GetFiles(strFolder));
        }

        [Theory]
        [InlineData("erika-at-example", "Viewer hangs", "strValidNameAndMail")]
        [InlineData("erika@mail.example.org", "", "strTaglineAndDescription")]
        public void SendRefusesIncompleteInput(string strMail, string strTagline, string strMessage)
        {
            string strFolder = Ui.NewFolder();
            var server = new FeedbackServer(0, strFolder);
            server.Start();
            using (FeedbackForm form = OpenDevForm(server, strMail, strTagline))
            using (var watcher = new Ui.DialogWatcher())
            {
                Ui.Get<SimpleButton>(form, "m_btnSend").PerformClick();
                var box = Assert.IsType<TemplateMessageBox>(Assert.Single(watcher.Seen));
                // For refused input the resource text is the box's Description, not its Text, and
                // the form stays open for correction.
                Assert.Equal(Ui.Res(typeof(FeedbackForm), strMessage), box.Description);
                Assert.True(form.Visible);
            }
            server.Stop();
            Assert.Empty(Directory.GetFiles(strFolder));
        }

        [Fact]
        public void AnUnhandledExceptionIsHandedOnToTheFeedbackForm()
        {
            // Product name and build 7 are set here; the feedback form's product field later shows
            // the assembly's name and its build field shows "7".
            LastChanceExceptionHandler.UpdateProductInfo(null, typeof(FeedbackForm).Assembly, 7);
            var ex = new InvalidOperationException("model " + Guid.NewGuid());
            FeedbackForm feedback = null;
            string strDescription = null;
            using (new Ui.DialogWatcher(form =>
            {
                // The ExceptionForm has its Send clicked and returns false; the next form is taken
                // as the feedback form, whose description and disabled type box are read while it
                // is showing.
                if (form is ExceptionForm)
                {
                    Ui.Get<SimpleButton>(form, "m_btnSend").PerformClick();
                    return false;
                }
                feedback = form as FeedbackForm;
                strDescription = Ui.Get<MemoEdit>(form, "m_txtDescription").Text;
                Assert.False(Ui.Get<ComboBoxEdit>(form, "m_cmbType").Enabled);
                return true;
            }))
            {
                LastChanceExceptionHandler.ProcessException("while loading", ex);
            }
            Assert.NotNull(feedback);
            Assert.Equal("Shared.FeedbackClient", Ui.Get<TextEdit>(feedback, "m_txtProduct").Text);
            Assert.Equal("7", Ui.Get<TextEdit>(feedback, "m_txtBuild").Text);
            Assert.Contains("while loading", strDescription);
            Assert.Contains(ex.Message, strDescription);
        }

        [Fact]
        public void ARepeatedErrorCountsAsTheSameOnlyWithTheSameTextAndException()
        {
            Exception ex;
            // ex is thrown and caught rather than only constructed.
            try { throw new InvalidOperationException("repeat"); } catch (Exception e) { ex = e; }
            // Two ExceptionForms with different texts are made for the same exception; the later
            // one, with strText, is what the checks compare against.
            using (new ExceptionForm("text " + Guid.NewGuid(), ex)) { }
            string strText = "text " + Guid.NewGuid();
            using (new ExceptionForm(strText, ex)) { }

            Assert.True(ExceptionForm.IsSameAsLastError(strText, ex));
            Assert.False(ExceptionForm.IsSameAsLastError("other", ex));
            // A new exception with the same type and message does not count as the same; the
            // comparison needs this very exception.
            Assert.False(ExceptionForm.IsSameAsLastError(strText, new InvalidOperationException("repeat")));
        }

        [Fact]
        public void DevSwitchStartsTheFeedbackFormWithItsServerField()
        {
            Type program = typeof(FeedbackForm).Assembly.GetType("Shared.FeedbackClient.Program");
            bool bServerShown = false;
            // The server field's visibility is read inside the callback, while the form started by
            // Main is showing.
            using (var watcher = new Ui.DialogWatcher(form => { bServerShown = Ui.Get<TextEdit>(form, "_textServer").Visible; return true; }))
            {
                Ui.Call(program, "Main", new object[] { new[] { "-dev" } });
                Assert.IsType<FeedbackForm>(Assert.Single(watcher.Seen));
            }
            Assert.True(bServerShown);
        }
    }
}
