using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.UI.General;
using Tests.MelnoNoBasicRuntime.Model;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// The main window (CityViewerForm with its CityViewerControl) opens, and every enabled item of
    /// its menus and toolbars runs without an exception: the windows they open are closed again,
    /// an exception form (the program's last-chance handler) counts as a failure.
    /// </summary>
    public class MainWindowTests
    {
        // Ends the program, closes the model, or restarts and leaves the test's process.
        private static readonly HashSet<string> Skipped = new HashSet<string> { "_itemExit", "_itemClose", "_itemCloseProject" };

        [Fact]
        public void MenusAndToolbarsOpenTheirWindowsWithoutExceptions()
        {
            ClickMenusAndToolbars(null);
        }

        /// <summary>With a model open (granted to the program's application id), the items that were disabled without one.</summary>
        [Fact]
        public void WithAModelTheItemsItEnablesOpenTheirWindowsWithoutExceptions()
        {
            ClickMenusAndToolbars(SmallModelWriter.Write(Ui.NewFolder(), "CityViewer"));
        }

        /// <summary>The camera toolbar's reset button puts a moved camera back, as Camera > Reset does.</summary>
        [Fact]
        public void TheResetCameraButtonResetsTheCamera()
        {
            CityViewerForm main = null;
            try
            {
                main = OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                LoadModelAndWait(control, SampleModel);
                var start = control.Runtime.Camera.Position;
                control.Runtime.Camera.Position = new Shared.Classes.Location(start.Geo.X + 40, start.Geo.Y + 40, start.Geo.Z);
                Ui.Get<ToolStripButton>(control, "_tsBtnResetCamera").PerformClick();
                Ui.WaitFor(() => false, 300);
                Assert.True((control.Runtime.Camera.Position.Model - start.Model).Length < 1f,
                    "camera at " + control.Runtime.Camera.Position + ", start " + start);
            }
            finally
            {
                CloseMainWindow(main);
            }
        }

        /// <summary>
        /// Opens the main window and clicks its enabled items; with strModel, it then opens that model
        /// and clicks only the items that the model enabled.
        /// </summary>
        private static void ClickMenusAndToolbars(string strModel)
        {
            string dummy = Ui.TempRoot; // settings of the program below the tests' folder
            EnsureEntryAssembly();
            var failures = new List<string>();
            var opened = new List<string>();
            ThreadExceptionEventHandler onThreadException = (s, e) => failures.Add("thread exception: " + e.Exception);
            Application.ThreadException += onThreadException;
            Func<Form, bool> answer = form =>
            {
                string strType = form.GetType().Name;
                // (the feedback form is also a window of the Help menu)
                if (strType == "ExceptionForm")
                    failures.Add(strType + ": " + AllText(form));
                return true;
            };
            CityViewerForm main = null;
            try
            {
                // the start-up windows (changelog, tips) are closed, the main window and its docked windows (the render target) stay
                using (new Ui.DialogWatcher(f => !(f is CityViewerForm) && !(f is WeifenLuo.WinFormsUI.Docking.DockContent) && answer(f)))
                {
                    main = new CityViewerForm(null, null, null, null, null, new Dictionary<string, bool>());
                    main.Show();
                    Ui.WaitFor(() => false, 3000);
                }
                Assert.True(main.Visible, "main window not shown (disposed: " + main.IsDisposed + "); " + string.Join("; ", failures));
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                var menu = Ui.Get<MenuStrip>(control, "_stripMainMenu");
                var container = Ui.Get<ToolStripContainer>(control, "_tscMainContainer");
                // the main menu is shown, inside its panel (not cut off below the toolbars)
                Assert.True(menu.Visible && menu.Parent == container.TopToolStripPanel && menu.Bottom <= container.TopToolStripPanel.Height,
                    "menu at " + menu.Bounds + " in a panel of height " + container.TopToolStripPanel.Height);
                Assert.Equal("File", menu.Items[0].Text);

                Func<List<ToolStripItem>> collectAll = () =>
                {
                    var all = new List<ToolStripItem>();
                    foreach (ToolStripMenuItem top in menu.Items.OfType<ToolStripMenuItem>().Where(i => i.Available))
                        Collect(top, all);
                    foreach (ToolStrip strip in container.TopToolStripPanel.Controls.OfType<ToolStrip>().Where(s => !(s is MenuStrip) && s.Visible))
                        all.AddRange(strip.Items.OfType<ToolStripButton>().Where(b => b.Available));
                    return all;
                };
                List<ToolStripItem> items = collectAll();
                Assert.True(items.Count(i => i.Enabled) > 20, "only " + items.Count(i => i.Enabled) + " menu items and buttons");
                if (strModel != null)
                {
                    var disabled = new HashSet<ToolStripItem>(items.Where(i => !i.Enabled));
                    bool bLoaded = false;
                    Exception loadFailure = null;
                    control.ModelLoaded += (s, e) => bLoaded = true;
                    control.Runtime.ModelLoadingFailed += (s, e) => loadFailure = e.Value.value2;
                    using (new Ui.DialogWatcher(answer))
                    {
                        control.LoadModel(strModel);
                        Ui.WaitFor(() => bLoaded || loadFailure != null, 15000);
                        Assert.True(bLoaded, "model not loaded: " + loadFailure + "; " + string.Join("; ", failures));
                        Ui.WaitFor(() => false, 500);
                    }
                    items = collectAll().Where(disabled.Contains).ToList();
                    Assert.True(items.Count(i => i.Enabled) > 3, "only " + items.Count(i => i.Enabled) + " items enabled by the model");
                }

                foreach (ToolStripItem item in items)
                {
                    if (Skipped.Contains(item.Name) || !item.Enabled)
                        continue;
                    string strItem = !string.IsNullOrEmpty(item.Name) ? item.Name : !string.IsNullOrEmpty(item.Text) ? item.Text : item.ToolTipText;
                    using (var watcher = new Ui.DialogWatcher(answer))
                    {
                        int iBefore = failures.Count;
                        try
                        {
                            item.PerformClick();
                        }
                        catch (Exception ex)
                        {
                            failures.Add(strItem + ": " + ex);
                        }
                        Ui.WaitFor(() => false, 400);
                        for (int i = iBefore; i < failures.Count; i++)
                            failures[i] = strItem + " -> " + failures[i];
                        opened.AddRange(watcher.Seen.Select(f => strItem + " -> " + f.GetType().Name));
                        // closed dialogs (ShowDialog) are not disposed (the tool windows are kept for reuse); Mono's finalizer of their tool
                        // strip hosts fails once the display is gone and ends the runner
                        foreach (Form form in watcher.Seen.Where(f => !f.IsDisposed && !(f is WeifenLuo.WinFormsUI.Docking.DockContent)))
                            form.Dispose();
                    }
                }
                Console.WriteLine("opened: " + string.Join(", ", opened));
                Assert.True(failures.Count == 0, string.Join(Environment.NewLine + Environment.NewLine, failures));
            }
            finally
            {
                Application.ThreadException -= onThreadException;
                if (main != null)
                {
                    var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                    var toolWindows = control == null ? new List<WeifenLuo.WinFormsUI.Docking.DockContent>() : new List<WeifenLuo.WinFormsUI.Docking.DockContent>(control.DockWindows);
                    using (new Ui.DialogWatcher())
                    {
                        main.Close();
                        Ui.WaitFor(() => false, 500);
                    }
                    main.Dispose();
                    foreach (Form form in toolWindows.Cast<Form>().Concat(Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(CityViewerForm).Assembly)).ToList())
                        if (!form.IsDisposed)
                            form.Dispose();
                }
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// The control reads its version and settings from Assembly.GetEntryAssembly(), which is null
        /// in the runner's test domain: an empty program is run in the domain once, which makes it
        /// the entry assembly (Mono sets the domain's entry assembly on its first ExecuteAssembly).
        /// </summary>
        internal static void EnsureEntryAssembly()
        {
            if (Assembly.GetEntryAssembly() != null)
                return;
            string strDir = Ui.NewFolder();
            var name = new AssemblyName("DesktopViewerTestEntry");
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, strDir);
            ModuleBuilder module = builder.DefineDynamicModule(name.Name, name.Name + ".exe");
            TypeBuilder type = module.DefineType("Program", TypeAttributes.Public);
            MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            builder.SetEntryPoint(main);
            builder.Save(name.Name + ".exe");
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(strDir, name.Name + ".exe"));
        }

        /// <summary>Opens the main window as the program starts it; the start-up windows (changelog, tips) are closed.</summary>
        internal static CityViewerForm OpenMainWindow()
        {
            string dummy = Ui.TempRoot; // settings of the program below the tests' folder
            EnsureEntryAssembly();
            Directory.CreateDirectory(Shared.Assembly.Paths.ProductTempPath); // the start's splash step makes it
            using (new Ui.DialogWatcher(f => !(f is CityViewerForm) && !(f is WeifenLuo.WinFormsUI.Docking.DockContent)))
            {
                var main = new CityViewerForm(null, null, null, null, null, new Dictionary<string, bool>());
                main.Show();
                Ui.WaitFor(() => false, 3000);
                return main;
            }
        }

        /// <summary>The README's sample model, beside bin/.</summary>
        internal static string SampleModel
        {
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(MainWindowTests).Assembly.Location), "../examples/sample-model/sample.ccf")); }
        }

        /// <summary>Writes the tests' small model into the folder, its CityViewer record granting the permission.</summary>
        internal static string WriteModelGranting(string strFolder, Shared.XML.CompactCityFeature.ModelPermission permission)
        {
            string ccf = SmallModelWriter.Write(strFolder, "CityViewer");
            var serializer = Shared.XML.CompactCityFeature.CompactCityFeature.GetSerializer();
            Shared.XML.CompactCityFeature.CompactCityFeature feature;
            using (FileStream fs = File.OpenRead(ccf))
                feature = (Shared.XML.CompactCityFeature.CompactCityFeature)serializer.Deserialize(fs);
            feature.ApplicationRecords[0].Grant.Add(permission.ToString());
            using (FileStream fs = File.Create(ccf))
                serializer.Serialize(fs, feature);
            return ccf;
        }

        /// <summary>Loads a model into the main window's viewer, as File > Open does, and waits until it is loaded.</summary>
        internal static void LoadModelAndWait(CityViewerControl control, string strModel)
        {
            bool bLoaded = false;
            control.ModelLoaded += (s, e) => bLoaded = true;
            control.LoadModel(strModel);
            Assert.True(Ui.WaitFor(() => bLoaded, 15000), "model not loaded");
        }

        /// <summary>Closes the main window (its questions answered) and disposes what it left open.</summary>
        internal static void CloseMainWindow(CityViewerForm main)
        {
            if (main == null)
                return;
            // a question whether to save first is answered No: the window closes all the way (SpatiaLite off again)
            using (new Ui.DialogWatcher(f => { if (!f.Modal) return true; f.DialogResult = DialogResult.No; return false; }))
            {
                main.Close();
                Ui.WaitFor(() => false, 500);
                // (a tool window disposed with it may still show an error box, answered the same way)
                main.Dispose();
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(CityViewerForm).Assembly).ToList())
                    form.Dispose();
            }
        }

        /// <summary>The leaves below a menu item; drop-downs are opened first, as some fill themselves then.</summary>
        private static void Collect(ToolStripMenuItem item, List<ToolStripItem> leaves)
        {
            if (!item.HasDropDownItems)
            {
                leaves.Add(item);
                return;
            }
            item.ShowDropDown();
            Ui.WaitFor(() => false, 50);
            foreach (ToolStripMenuItem child in item.DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Available).ToList())
                Collect(child, leaves);
            item.HideDropDown();
        }

        private static string AllText(Control control)
        {
            var parts = new List<string> { control.Text };
            foreach (Control child in control.Controls)
                parts.Add(AllText(child));
            string strText = string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
            return strText.Length > 1500 ? strText.Substring(0, 1500) : strText;
        }
    }
}
