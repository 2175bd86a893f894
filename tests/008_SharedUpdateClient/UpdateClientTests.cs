/*
 * Tests the update client's form against a local UpdateServer that the proxy settings make the
 * route for its requests. StartServerAsProxy lays out one offered build as folders
 * CityViewer/1.1.0/120 holding Setup.exe, starts the server and sets a custom proxy at its port on
 * the ProxySettings instance. SearchNow initializes the static UpdateClient with the installed
 * version and build, opens the form, clicks search and waits for the answer. The tests then check
 * the status, link and product texts, follow the download link while a DialogWatcher answers its
 * dialogs, and call the program's Main by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;
using Shared.UpdateClient.Forms;
using Stubs.Servers;
using Xunit;

namespace Tests.SharedUpdateClient
{
    public class UpdateClientTests
    {
        /// <summary>Offers CityViewer 1.1.0 build 120 and points the proxy settings at the replacement server.</summary>
        private static UpdateServer StartServerAsProxy()
        {
            string strFolder = Ui.NewFolder();
            string strBuild = Path.Combine(strFolder, "CityViewer", "1.1.0", "120");
            Directory.CreateDirectory(strBuild);
            File.WriteAllText(Path.Combine(strBuild, "Setup.exe"), "setup");
            var server = new UpdateServer(0, strFolder);
            server.Start();

            // Host and port are set on the instance GetInstance returned; no settings file is
            // written in this method.
            ProxySettings.SettingsFilename = Path.Combine(Ui.NewFolder(), "ProxySettings.xml");
            ProxySettings settings = ProxySettings.GetInstance();
            settings.SettingsType = ProxySettings.ProxySettingsType.Custom;
            settings.AuthenticationType = ProxySettings.ProxyAuthenticationType.None;
            settings.Host = "127.0.0.1";
            settings.Port = server.Port;
            return server;
        }

        /// <summary>Opens the update form of the given installation and clicks its search button.</summary>
        private static UpdateForm SearchNow(string strVersion, int iBuild)
        {
            global::Shared.UpdateClient.Client.UpdateClient.Initialize("CityViewer", strVersion, iBuild, null, true, false);
            var form = new UpdateForm(true, "CityViewer", false, false, false);
            form.Show();
            var button = Ui.Get<SimpleButton>(form, "m_btnSearch");
            var status = Ui.Get<LabelControl>(form, "m_lblStatus");
            button.PerformClick();
            // Search is done once the button is enabled again and the status has text; waits up to
            // WaitFor's default of ten seconds.
            Assert.True(Ui.WaitFor(() => button.Enabled && status.Text != ""), "no answer to the update request");
            return form;
        }

        /// <summary>
        /// An installation at 1.0.0 build 100 is older than the offered 1.1.0 build 120 and gets
        /// the new-update status; one at 1.1.0 build 120 gets the latest-version status.
        /// </summary>
        [Theory]
        [InlineData("1.0.0", 100, "strNewUpdate")]
        [InlineData("1.1.0", 120, "strLatestVersion")]
        public void SearchNowShowsWhatTheServerOffers(string strVersion, int iBuild, string strStatus)
        {
            UpdateServer server = StartServerAsProxy();
            using (UpdateForm form = SearchNow(strVersion, iBuild))
            {
                Assert.Equal(Ui.Res(typeof(UpdateForm), strStatus), Ui.Get<LabelControl>(form, "m_lblStatus").Text);
                var link = Ui.Get<LinkLabel>(form, "m_lblLink");
                // The link is shown only when a newer build is offered.
                Assert.Equal(strStatus == "strNewUpdate", link.Visible);
                if (link.Visible)
                {
                    Assert.StartsWith("Version: 1.1.0, Build 120", Ui.Get<LabelControl>(form, "m_lblProductInfo").Text);
                    Assert.Equal("http://127.0.0.1:" + server.Port + "/download/CityViewer/1.1.0/120/Setup.exe", link.Links[0].LinkData);
                }
            }
            server.Stop();
        }

        [Fact]
        public void InitializeKeepsTheMultiArchitectureMode()
        {
            global::Shared.UpdateClient.Client.UpdateClient.Initialize("CityViewer", "1.0.0", 100, null, true, false, true, true);
            // Ui.Get accepts a Type, which reads the static field of UpdateClient instead of an
            // instance field.
            Assert.True(Ui.Get<bool>(typeof(global::Shared.UpdateClient.Client.UpdateClient), "_bMultiArchitectureMode"));
        }

        /// <summary>
        /// Yields every nested control depth-first, each parent before its children.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control c in Descendants(child)) yield return c;
            }
        }

        [Fact]
        public void DownloadLinkSavesTheOfferedSetupAndAsksToExit()
        {
            UpdateServer server = StartServerAsProxy();
            string strTarget = Path.Combine(Ui.NewFolder(), "Setup.exe");
            using (UpdateForm form = SearchNow("1.0.0", 100))
            using (new Ui.DialogWatcher(dialog =>
            {
                // Returning false leaves the progress form open, so the download it shows is not
                // cut short.
                if (dialog is global::Shared.UpdateClient.Forms.DownloadProgressForm) return false;
                if (dialog is TemplateMessageBox)
                {
                    // The message box is answered with its middle button; returning false keeps
                    // the watcher from closing it a second time.
                    Ui.Get<SimpleButton>(dialog, "_btnMiddle").PerformClick();
                    return false;
                }
                // the save dialog: the offered file name, changed to a folder of the test
                Descendants(dialog).OfType<ComboBox>().First(c => c.Text == "Setup.exe").Text = strTarget;
                // Clicking Save accepts the file name typed just above.
                Descendants(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
                return false;
            }))
            {
                var link = Ui.Get<LinkLabel>(form, "m_lblLink");
                // Calls the private link handler with the first link, as a user's click on it
                // would.
                Ui.Call(form, "OnDownloadLinkClicked", link, new LinkLabelLinkClickedEventArgs(link.Links[0]));
                // After the download, TerminationRequester holds the path the setup was saved to.
                Assert.Equal(strTarget, form.TerminationRequester);
            }
            server.Stop();
            Assert.Equal("setup", File.ReadAllText(strTarget));
        }

        [Fact]
        public void ProgramWithANonNumericBuildShowsTheErrorDialog()
        {
            Type program = typeof(UpdateForm).Assembly.GetType("Shared.UpdateClient.Program");
            using (var watcher = new Ui.DialogWatcher())
            {
                // The argument array is wrapped in an object array so that Main receives it as its
                // one string[] parameter; "abc" is the non-numeric build.
                Ui.Call(program, "Main", new object[] { new[] { "CityViewer", "1.0.0", "abc" } });
                var box = Assert.IsType<TemplateMessageBox>(Assert.Single(watcher.Seen));
                Assert.Equal(Ui.Res(typeof(UpdateForm), "strError"), box.Text);
                // The expected description is made by the same failing conversion, so it matches
                // the text of the current culture.
                Assert.Equal(CaughtMessage(), box.Description);
            }
        }

        private static string CaughtMessage()
        {
            try { Convert.ToInt16("abc"); } catch (FormatException e) { return e.Message; }
            return null;
        }
    }
}
