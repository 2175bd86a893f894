/*
 * Tests WebViewerControl through IWebViewerAccess calls and the IWebViewerNETEvents it raises. One
 * Page fixture is shared by all tests: it disposes any leftover runtime singleton, records event
 * names in order, shows the form and waits for initialization, and each test's constructor clears
 * the recorded events. Because the control, its runtime and its settings outlive a single test,
 * the tests restore values they change and close models they load in finally blocks. Dialog tests
 * nest DialogWatchers, where each inner one answers one dialog type and an outer one records and
 * closes the error boxes those answers raise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MelnoNo.WebViewer;
using MelnoNo.WebViewer.UI.Popups;
using MelnoNo.WebViewer.UI.Settings;
using Shared.UI.Forms;
using Shared.XML.CompactCityFeature;
using Tests.MelnoNoBasicRuntime.Model;
using WebViewer;
using Xunit;

namespace Tests.MelnoNoWebViewer
{
    /// <summary>
    /// The browser control driven as a page's script drives it: through IWebViewerAccess, with
    /// the IWebViewerNETEvents it raises, in a form that stands in for the browser.
    /// </summary>
    public class WebViewerControlTests : IClassFixture<WebViewerControlTests.Page>
    {
        private readonly Page page;

        public WebViewerControlTests(Page page)
        {
            this.page = page;
            // Clears the shared list so each test sees only the events its own calls raise.
            page.Events.Clear();
        }

        /// <summary>
        /// A shown form holding an initialized control, one for all tests as in a browser process
        /// (the runtime is one per process); the events it raised, in order.
        /// </summary>
        public sealed class Page : IDisposable
        {
            public readonly Form Form = new Form { Width = 800, Height = 600 };
            public readonly WebViewerControl Control = new WebViewerControl { Dock = DockStyle.Fill };
            public readonly List<string> Events = new List<string>();

            /// <summary>
            /// The control is added before Show, so it is created inside the shown form. The
            /// constructor waits up to 20 seconds for either initialization event.
            /// </summary>
            public Page()
            {
                // the runtime is a singleton: one that an earlier test left open would be used
                DisposeRuntime();
                // The events are reached through the interface, so the control is viewed as
                // IWebViewerNETEvents to subscribe.
                IWebViewerNETEvents ev = Control;
                ev.InitializationCompleteEvent += () => Events.Add("InitializationComplete");
                ev.InitializationFailedEvent += () => Events.Add("InitializationFailed");
                ev.ModelLoadedEvent += () => Events.Add("ModelLoaded");
                ev.ModelLoadingFailedEvent += () => Events.Add("ModelLoadingFailed");
                ev.ModelClosedEvent += () => Events.Add("ModelClosed");
                Form.Controls.Add(Control);
                Form.Show();
                Ui.WaitFor(() => Events.Contains("InitializationComplete") || Events.Contains("InitializationFailed"), 20000);
                // Keeps a copy of the initialization events, because each test clears Events; if
                // neither event came in time, the copy is empty and the first test fails.
                Initialization = string.Join(",", Events);
            }

            public string Initialization { get; private set; }

            public IWebViewerAccess Access
            {
                get { return Control; }
            }

            public void Dispose()
            {
                Form.Close();
                Form.Dispose();
                // Disposing the runtime after the form keeps a later fixture from picking up this
                // runtime.
                DisposeRuntime();
            }

            private static void DisposeRuntime()
            {
                // Disposes a runtime only if one exists, then clears Instance so that the next
                // control creates a new one.
                MelnoNo.BasicRuntime.BasicRuntime.Instance?.Dispose();
                MelnoNo.BasicRuntime.BasicRuntime.Instance = null;
            }
        }

        [Fact]
        public void ControlInitializesInItsHostAndAnswersTheSafetyQuery()
        {
            Assert.Equal("InitializationComplete", page.Initialization);
            Guid iid = typeof(IWebViewerAccess).GUID;
            int iSupported, iEnabled;
            // 0 is the COM success code for the interface's safety query.
            Assert.Equal(0, page.Control.GetInterfaceSafetyOptions(ref iid, out iSupported, out iEnabled));
            // Masking with 3 requires both of the two lowest option bits to be reported as
            // supported.
            Assert.Equal(3, iSupported & 3);
            Assert.False(string.IsNullOrEmpty(page.Access.GetVersion()));
        }

        [Fact]
        public void TheFieldOfViewIsClampedTo120Degrees()
        {
            // the field of view is clamped to 1..120 degrees
            page.Access.SetFloat(CONFIG_SETTING.CS_FIELD_OF_VIEW, 500f);
            // 500 is stored as the 120-degree upper limit, compared to two decimals.
            Assert.Equal(120f, page.Access.GetFloat(CONFIG_SETTING.CS_FIELD_OF_VIEW), 2);
        }

        [Fact]
        public void TheTimeOfDayReadsAsAStringInWholeSeconds()
        {
            // The old value is kept and restored in finally, because the setting stays with the
            // shared runtime for later tests.
            int iBefore = page.Access.GetInteger(CONFIG_SETTING.CS_TIME_OF_DAY);
            try
            {
                page.Access.SetInteger(CONFIG_SETTING.CS_TIME_OF_DAY, 1500000001);
                // Whatever integer is stored, its string form must be exactly that integer's
                // decimal digits.
                Assert.Equal(page.Access.GetInteger(CONFIG_SETTING.CS_TIME_OF_DAY).ToString(), page.Access.GetString(CONFIG_SETTING.CS_TIME_OF_DAY));
            }
            finally
            {
                page.Access.SetInteger(CONFIG_SETTING.CS_TIME_OF_DAY, iBefore);
            }
        }

        [Fact]
        public void TheAddressPanelShownByShowToolbarIsReportedShown()
        {
            page.Access.ShowToolbar(USER_INTERFACE.UI_TOOLBAR_ADDRESS, 1);
            try
            {
                Assert.Equal(1, page.Access.IsToolbarShown(USER_INTERFACE.UI_TOOLBAR_ADDRESS));
            }
            finally
            {
                // Hides the panel again even if the check fails, then checks that hiding is
                // reported as 0.
                page.Access.ShowToolbar(USER_INTERFACE.UI_TOOLBAR_ADDRESS, 0);
            }
            Assert.Equal(0, page.Access.IsToolbarShown(USER_INTERFACE.UI_TOOLBAR_ADDRESS));
        }

        [Fact]
        public void AnUnknownSettingIdReadsZeroOrThrowsWhenAsked()
        {
            // an unknown id reads 0; once unknown ids are to throw, the page gets the error
            Assert.Equal(0, page.Access.GetInteger(424242));
            page.Access.SetBool(CONFIG_SETTING.CS_THROW_ERROR_ON_UNKNOWN_CONSTANT, true);
            Assert.ThrowsAny<Exception>(() => page.Access.GetInteger(424242));
            // With no model loaded, the first basic layer's name reads as an empty string without
            // an exception, even with the throwing option on.
            Assert.Equal("", page.Access.GetLayerName((int)LAYER.TYPE.LAYER_BASIC, 0));
        }

        [Fact]
        public void AModelThatCannotBeReadRaisesLoadingFailedAndNavigationStaysIdle()
        {
            // The file is named in a new empty folder and never created, so loading it must fail.
            string strMissing = Path.Combine(Ui.NewFolder(), "missing.zcf");
            page.Access.LoadModel(strMissing);
            // Waits for either outcome, so a wrong outcome fails the assertion below rather than
            // timing out.
            Assert.True(Ui.WaitFor(() => page.Events.Contains("ModelLoadingFailed") || page.Events.Contains("ModelLoaded"), 20000));
            Assert.Contains("ModelLoadingFailed", page.Events);
            Assert.Equal(0, page.Access.IsModelLoaded());

            // without a model the camera calls change nothing and read 0
            page.Access.SetCameraPosition(100, 200, 30);
            page.Access.MoveForwardBackward(5f);
            Assert.Equal(0.0, page.Access.GetCameraPositionX());
            // With no model, a measurement cannot start and the call returns -1.
            Assert.Equal(-1, page.Access.StartMeasurement(0, 1f, 255, 0, 0, 0));
        }

        [Fact]
        public void ALoadedModelIsNavigatedAndTheCameraReadBack()
        {
            // the small test model, granted to this control's application id
            string strCcf = SmallModelWriter.Write(Ui.NewFolder());
            // Reads the model, sets its first application record's id to "WebViewer" and writes it
            // back; File.Create truncates the old file first.
            var serializer = CompactCityFeature.GetSerializer();
            CompactCityFeature feature;
            using (FileStream fs = File.OpenRead(strCcf))
                feature = (CompactCityFeature)serializer.Deserialize(fs);
            feature.ApplicationRecords[0].Id = "WebViewer";
            using (FileStream fs = File.Create(strCcf))
                serializer.Serialize(fs, feature);

            page.Access.LoadModel(strCcf);
            try
            {
                Assert.True(Ui.WaitFor(() => page.Events.Contains("ModelLoaded") || page.Events.Contains("ModelLoadingFailed"), 20000));
                Assert.Equal(1, page.Access.IsModelLoaded());
                // the perspective camera (the user's settings, shared with other tests, may hold another)
                page.Access.SetInteger(CONFIG_SETTING.CS_CAMERA_MODE, (int)CityViewer.XML.Types.CameraMode.Exploration_Orbit_Model);

                // above the model's square (model X 0..10 lies west of the origin's easting)
                page.Access.SetCameraPosition(349995, 5600005, 20);
                // Position is compared to two decimals in the model's coordinate system.
                Assert.Equal(349995, page.Access.GetCameraPositionX(), 2);
                Assert.Equal(5600005, page.Access.GetCameraPositionY(), 2);
                Assert.Equal(20, page.Access.GetCameraPositionZ(), 2);

                // a step forward moves the camera along its (unit) direction, here towards a target
                page.Access.SetCameraTarget(350005, 5600015, 20);
                double dx = page.Access.GetCameraDirectionX(), dy = page.Access.GetCameraDirectionY(), dz = page.Access.GetCameraDirectionZ();
                // The direction reads as a unit vector, to three decimals.
                Assert.Equal(1.0, Math.Sqrt(dx * dx + dy * dy + dz * dz), 3);
                page.Access.MoveForwardBackward(5f);
                // Expected position is start plus 5 times the direction, for example x = 349995 +
                // 5·dx.
                Assert.Equal(349995 + 5 * dx, page.Access.GetCameraPositionX(), 2);
                Assert.Equal(5600005 + 5 * dy, page.Access.GetCameraPositionY(), 2);
                Assert.Equal(20 + 5 * dz, page.Access.GetCameraPositionZ(), 2);
            }
            finally
            {
                // The model is closed even on failure, so later tests start without one.
                page.Access.CloseModel();
            }
        }

        [Fact]
        public void DialogsOpenByTheirIds()
        {
            using (var watcher = new Ui.DialogWatcher())
            {
                // Each id opens its dialog, which the watcher records and closes; the expected
                // order is the collision form, then the controls form.
                page.Access.Open(USER_INTERFACE.UI_DIALOG_SETTINGS_COLLISION);
                page.Access.Open(USER_INTERFACE.UI_DIALOG_SETTINGS_KEYS);
                Assert.True(Ui.WaitFor(() => watcher.Seen.Count >= 2, 5000));
                Assert.Equal(new[] { "CollisionForm", "ControlsForm" }, watcher.Seen.ConvertAll(f => f.GetType().Name));
            }

            // the error boxes are closed by a watcher of their own, as the dialog's watcher waits in them
            var errors = new List<string>();
            // TemplateDialogForm instances are left to the inner watchers; any other new form,
            // such as an error box, has its text recorded in errors and is closed.
            using (new Ui.DialogWatcher(f => { if (f is TemplateDialogForm) return false; errors.Add(Describe(f)); return true; }))
            {
                // the cache dialog, closed with its own path chosen but no folder, stays open with
                // an error; back on the default path it closes
                bool bStayedOpen = false;
                // Chooses the own cache path with no folder set, closes, and records whether the
                // form stayed visible with exactly one error; it then chooses the default path and
                // returns true, so the watcher closes it.
                using (new Ui.DialogWatcher(f =>
                {
                    if (!(f is CacheForm)) return false;
                    Ui.Get<RadioButton>(f, "m_rOwnCachePath").Checked = true;
                    f.Close();
                    bStayedOpen = f.Visible && errors.Count == 1;
                    Ui.Get<RadioButton>(f, "m_rDefaultCachePath").Checked = true;
                    return true;
                }))
                    page.Access.Open(USER_INTERFACE.UI_DIALOG_CACHECONFIG);
                Assert.True(bStayedOpen, string.Join("|", errors));

                // the password dialog's OK with a required field empty keeps it open with an error
                var args = new MelnoNo.BasicRuntime.Services.ServiceAccessArgs(true, true);
                var results = new List<DialogResult>();
                using (new Ui.DialogWatcher(f =>
                {
                    if (!(f is UserPasswordForm)) return false;
                    Ui.Get<TextBox>(f, "_textUsername").Text = "user";
                    // The first OK has the password empty, so DialogResult stays None and an error
                    // box opens; the second OK, with a password, gives OK. Returning false stops
                    // the watcher from closing a form that OK already ended.
                    Ui.Get<Button>(f, "_btnOk").PerformClick();
                    results.Add(f.DialogResult);
                    Ui.Get<TextBox>(f, "_textPassword").Text = "secret";
                    Ui.Get<Button>(f, "_btnOk").PerformClick();
                    results.Add(f.DialogResult);
                    return false;
                }))
                    Ui.Call(page.Control, "OnPasswordRequest", page.Control, args);
                Assert.Equal("None,OK", string.Join(",", results));
                // Two errors in total: one from the cache form and one from the password form.
                Assert.Equal(2, errors.Count);
                Assert.Equal("user", args.Username);
                Assert.Equal("secret", args.Password);
            }
        }

        [Fact]
        public void ScriptMessagesGoToTheLogAtTheirLevel()
        {
            // A unique marker finds this call's line among all the lines in the shared log.
            string strMarker = "page says " + Guid.NewGuid().ToString("N");
            page.Access.Log((int)LOG.TYPE_ERROR, strMarker);
            // Flushes the logger so that the line is in the file before it is read.
            global::Shared.Log.log4netConfigurator.FlushBuffers();
            string strLine = Array.Find(ReadShared(global::Shared.Log.log4netConfigurator.LogFilePhysical), l => l.Contains(strMarker));
            Assert.NotNull(strLine);
            Assert.Contains("ERROR", strLine);
            Assert.Contains("JavaScript", strLine);
        }

        private static string[] ReadShared(string strFile)
        {
            // FileShare.ReadWrite lets the file be opened while the logger still holds it open for
            // writing.
            using (var fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fs))
                return reader.ReadToEnd().Split('\n');
        }

        [Fact]
        public void AWallNeedsTwoPoints()
        {
            using (var watcher = new Ui.DialogWatcher())
            {
                // the wall's points are parsed before the model is asked for; one point is refused
                page.Access.LoadModelWithWall(Path.Combine(Ui.NewFolder(), "missing.zcf"), "10,20", 5f, 1f, 255, 0, 0);
                Assert.True(Ui.WaitFor(() => watcher.Seen.Count > 0, 5000));
                // The error text may be in a form's title or in its controls, so the title and all
                // control texts of every seen form are searched.
                Assert.Contains(Ui.Res(typeof(WebViewerControl), "strInvalidWallDefinition"),
                    string.Join("|", watcher.Seen.ConvertAll(f => f.Text + " " + Describe(f))));
            }
        }

        /// <summary>
        /// Joins the texts of every control in the form, depth-first, each followed by a space.
        /// </summary>
        private static string Describe(Form form)
        {
            var sb = new global::System.Text.StringBuilder();
            foreach (Control c in form.Controls)
                Collect(c, sb);
            return sb.ToString();
        }

        private static void Collect(Control c, global::System.Text.StringBuilder sb)
        {
            sb.Append(c.Text).Append(' ');
            foreach (Control child in c.Controls)
                Collect(child, sb);
        }
    }
}
