/*
 * Drives the proxy settings form and the connection test form through their private controls,
 * fetched by reflection, and checks what reaches the settings file. Each test points the static
 * ProxySettings.SettingsFilename at a file in a new folder before any form or GetInstance call,
 * because both read and write through that one path. A DialogWatcher catches the message box that
 * refuses incomplete input. The connection tests run the test form against a local UpdateServer
 * used as the proxy, or against a loopback port where nothing listens.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DevExpress.XtraEditors;
using Shared.ProxyClient.Forms;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;
using Stubs.Servers;
using Xunit;

namespace Tests.SharedProxyClient
{
    public class ProxyClientTests
    {
        /// <summary>
        /// Sets the shared settings path before constructing the form, so the form works on this
        /// test's file. The form is shown because the tests close it as a user would and expect
        /// Close either to save or to refuse.
        /// </summary>
        private static ProxyForm OpenProxyForm(string strSettingsFile)
        {
            ProxySettings.SettingsFilename = strSettingsFile;
            var form = new ProxyForm();
            form.Show();
            return form;
        }

        [Fact]
        public void ProxyFormSavesTheManualProxyAndItIsReadBack()
        {
            string strFile = Path.Combine(Ui.NewFolder(), "ProxySettings.xml");
            using (ProxyForm form = OpenProxyForm(strFile))
            {
                Ui.Get<CheckEdit>(form, "_radioManual").Checked = true;
                Ui.Get<TextEdit>(form, "_textHost").Text = "127.0.0.1";
                Ui.Get<TextEdit>(form, "_textPort").Text = "18099";
                Ui.Get<MemoEdit>(form, "_textLocal").Text = "http://intranet.example/";
                Ui.Get<CheckEdit>(form, "_radioNoAuth").Checked = true;
                // Closing is what writes the file, so the settings read below depend on it.
                form.Close();
            }

            // Sets the path again before GetInstance so that the instance reads the file this test
            // just wrote.
            ProxySettings.SettingsFilename = strFile;
            ProxySettings settings = ProxySettings.GetInstance();
            Assert.Equal(ProxySettings.ProxySettingsType.Custom, settings.SettingsType);
            Assert.Equal(ProxySettings.ProxyAuthenticationType.None, settings.AuthenticationType);
            Assert.Equal("http://127.0.0.1", settings.Host);
            Assert.Equal(18099, settings.Port);
            Assert.Equal(new List<string> { "http://intranet.example/" }, settings.ExcludeList);
            Assert.Equal(new WebProxy("http://127.0.0.1:18099").Address, ((WebProxy)settings.GetWebRequest("http://www.updates.example/").Proxy).Address);

            // the file holds the proxy password, so only its user may read it
            var stat = Process.Start(new ProcessStartInfo("stat", "-c %a \"" + strFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // "stat -c %a" prints the permission bits in octal, so this check needs a Unix-like
            // system with that tool; Trim removes the trailing newline.
            Assert.Equal("600", stat.StandardOutput.ReadToEnd().Trim());
        }

        [Fact]
        public void ProxyFormSavesTheBypassForLocalAddresses()
        {
            string strFile = Path.Combine(Ui.NewFolder(), "ProxySettings.xml");
            using (ProxyForm form = OpenProxyForm(strFile))
            {
                Ui.Get<CheckEdit>(form, "_radioManual").Checked = true;
                Ui.Get<TextEdit>(form, "_textHost").Text = "127.0.0.1";
                Ui.Get<TextEdit>(form, "_textPort").Text = "18099";
                // The bypass check box is stored as BypassLocal, which is read back below.
                Ui.Get<CheckEdit>(form, "_checkBypass").Checked = true;
                Ui.Get<CheckEdit>(form, "_radioNoAuth").Checked = true;
                form.Close();
            }

            ProxySettings.SettingsFilename = strFile;
            Assert.True(ProxySettings.GetInstance().BypassLocal);
        }

        /// <summary>
        /// Two refusals: an empty port with no authentication gives the host-or-port message, and a
        /// port with custom credentials chosen but none typed gives the username-or-password
        /// message.
        /// </summary>
        [Theory]
        [InlineData("", false, "strProxyHostOrPortMissing")]
        [InlineData("8080", true, "strUsernameOrPasswordMissing")]
        public void ProxyFormKeepsIncompleteSettingsOpenAndUnsaved(string strPort, bool bCustomCredentials, string strMessage)
        {
            string strFile = Path.Combine(Ui.NewFolder(), "ProxySettings.xml");
            using (ProxyForm form = OpenProxyForm(strFile))
            using (var watcher = new Ui.DialogWatcher())
            {
                Ui.Get<CheckEdit>(form, "_radioManual").Checked = true;
                Ui.Get<TextEdit>(form, "_textHost").Text = "127.0.0.1";
                Ui.Get<TextEdit>(form, "_textPort").Text = strPort;
                Ui.Get<CheckEdit>(form, bCustomCredentials ? "_radioCustomCredentials" : "_radioNoAuth").Checked = true;
                // Close is refused here, so the form must still be visible afterwards.
                form.Close();
                Assert.True(form.Visible);
                // Exactly one new form may appear, and it must be the message box with the
                // expected resource text.
                var box = Assert.IsType<TemplateMessageBox>(Assert.Single(watcher.Seen));
                Assert.Equal(Ui.Res(typeof(ProxyForm), strMessage), box.Description);
            }
            // A refused close writes nothing, so the file is never created.
            Assert.False(File.Exists(strFile));
        }

        private static string TestConnection(int iProxyPort)
        {
            ProxySettings.SettingsFilename = Path.Combine(Ui.NewFolder(), "ProxySettings.xml");
            using (var form = new ProxyConfigTestForm(ProxySettings.ProxySettingsType.Custom, ProxySettings.ProxyAuthenticationType.None,
                null, null, false, null, false, new List<string>(), "127.0.0.1", iProxyPort))
            {
                form.Show();
                Ui.Get<TextEdit>(form, "_textAddress").Text = "http://www.testhost.example/";
                Ui.Get<SimpleButton>(form, "_btnTest").PerformClick();
                return Ui.Get<MemoEdit>(form, "_textLog").Text;
            }
        }

        [Fact]
        public void ConnectionTestSucceedsThroughTheProxy()
        {
            // The server is given port 0 and its actual port is read back from server.Port, not
            // fixed.
            var server = new UpdateServer(0, Ui.NewFolder());
            server.Start();
            string strLog = TestConnection(server.Port);
            server.Stop();
            Assert.EndsWith(Ui.Res(typeof(ProxyForm), "strProxyTestSucceeded"), strLog);
        }

        [Fact]
        public void ConnectionTestSucceedsWhenRepeated()
        {
            var server = new UpdateServer(0, Ui.NewFolder());
            server.Start();
            ProxySettings.SettingsFilename = Path.Combine(Ui.NewFolder(), "ProxySettings.xml");
            using (var form = new ProxyConfigTestForm(ProxySettings.ProxySettingsType.Custom, ProxySettings.ProxyAuthenticationType.None,
                null, null, false, null, false, new List<string>(), "127.0.0.1", server.Port))
            {
                form.Show();
                Ui.Get<TextEdit>(form, "_textAddress").Text = "http://www.testhost.example/";
                // Three clicks on one form, each of which must end the log with the success text,
                // so a repeated test on the same form keeps working.
                for (int i = 0; i < 3; i++)
                {
                    Ui.Get<SimpleButton>(form, "_btnTest").PerformClick();
                    Assert.EndsWith(Ui.Res(typeof(ProxyForm), "strProxyTestSucceeded"), Ui.Get<MemoEdit>(form, "_textLog").Text);
                }
            }
            server.Stop();
        }

        [Fact]
        public void ConnectionTestFailsWhenNoProxyAnswers()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A listener on port 0 gets a free port from the system; it is stopped at once, so a
            // connection to that port is refused and the log shows ConnectFailure.
            int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string strLog = TestConnection(iPort);
            Assert.Contains("Status: ConnectFailure", strLog);
            Assert.EndsWith(Ui.Res(typeof(ProxyForm), "strProxyTestFailed"), strLog);
        }
    }
}
