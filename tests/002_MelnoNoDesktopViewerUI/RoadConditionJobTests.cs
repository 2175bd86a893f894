using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools.RoadCondition;
using NetTopologySuite.Geometries;
using Shared.Classes;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// The road condition job in the main window (started with -panorama, the sample model open): login on a
    /// new workspace whose road shapefile is copied as the login copies it, streets, sections and
    /// parts listed, a condition set in the wizard that a double-click on a part opens, saved and
    /// read back.
    /// </summary>
    public class RoadConditionJobTests
    {
        [Fact]
        public void LoginListsTheRoadsAndAConditionSetInTheWizardIsSavedAndReadBack()
        {
            string dummy = Ui.TempRoot;
            MainWindowTests.EnsureEntryAssembly();
            string strWorkspace = NewWorkspace();
            var messages = new List<string>();
            CityViewerForm main = null;
            try
            {
                using (new Ui.DialogWatcher(f => !(f is CityViewerForm) && !(f is WeifenLuo.WinFormsUI.Docking.DockContent)))
                {
                    main = new CityViewerForm(null, null, null, null, null, new Dictionary<string, bool> { { "panorama", true } });
                    main.Show();
                    Ui.WaitFor(() => false, 2000);
                }
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                // message boxes are noted and closed; the wizard and the save's progress form stay
                using (new Ui.DialogWatcher(f => { if (!(f is Shared.UI.Forms.TemplateMessageBox)) return false; messages.Add(f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text))); return true; }))
                {
                    // the sample model grants the overlays that the road parts are drawn with
                    MainWindowTests.LoadModelAndWait(control, MainWindowTests.SampleModel);
                    var form = Ui.Get<RoadConditionForm>(control, "_formRoadCondition");
                    // the tool's button opens its window
                    var container = Ui.Get<ToolStripContainer>(control, "_tscMainContainer");
                    container.TopToolStripPanel.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripButton>()).Single(b => b.Tag == form).PerformClick();
                    Assert.True(Ui.WaitFor(() => form.Visible && form.IsHandleCreated, 5000), "window not shown");
                    Ui.Get<TextBox>(form, "_textWorkspace").Text = strWorkspace;
                    Ui.Get<TextBox>(form, "_textUser").Text = "tester";
                    Ui.Get<Button>(form, "_btnLogin").PerformClick();
                    Assert.True(Ui.WaitFor(() => form.LoggedIn, 15000), "not logged in: " + string.Join("; ", messages));

                    // streets, then the sections of Main Street, then the parts of its section 1
                    var streets = Ui.Get<DataGridView>(form, "_gvStreets");
                    Assert.Equal(new[] { "MAIN", "SIDE" }, streets.Rows.Cast<DataGridViewRow>().Select(r => ((Street)r.Tag).StreetKey).OrderBy(k => k));
                    int iMain = streets.Rows.Cast<DataGridViewRow>().First(r => ((Street)r.Tag).StreetKey == "MAIN").Index;
                    Ui.Call(form._tab2, "GvShapesOnCellContentDoubleClick", streets, new DataGridViewCellEventArgs(1, iMain));
                    var sections = Ui.Get<DataGridView>(form, "_gvSections");
                    Assert.Equal(new[] { "1", "2" }, sections.Rows.Cast<DataGridViewRow>().Select(r => ((StreetSection)r.Tag).Section).OrderBy(k => k));
                    int iSection = sections.Rows.Cast<DataGridViewRow>().First(r => ((StreetSection)r.Tag).Section == "1").Index;
                    Ui.Call(form._tab3, "GvShapesOnCellContentDoubleClick", sections, new DataGridViewCellEventArgs(1, iSection));
                    var parts = Ui.Get<DataGridView>(form, "_gvParts");
                    Assert.Equal(new[] { "main-1", "main-2" }, parts.Rows.Cast<DataGridViewRow>().Select(r => ((StreetPart)r.Tag).Name).OrderBy(k => k));

                    int iPart = parts.Rows.Cast<DataGridViewRow>().First(r => ((StreetPart)r.Tag).Name == "main-1").Index;
                    Ui.Call(form._tab4, "GvShapesOnCellContentDoubleClick", parts, new DataGridViewCellEventArgs(1, iPart));
                    var wizard = Application.OpenForms.OfType<ZWWizardForm>().Single();
                    // a pattern with a fractional percentage, applied where the decimal separator is a comma
                    var culture = Thread.CurrentThread.CurrentCulture;
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    try
                    {
                        wizard.ApplyPattern(new ConditionPattern("p", null, new Condition { ZWRIS_percent = 12.5 }, null));
                    }
                    finally
                    {
                        Thread.CurrentThread.CurrentCulture = culture;
                    }
                    Assert.Equal(12.5, ((StreetPart)parts.Rows[iPart].Tag).Condition.ZWRIS_percent);
                    Ui.Get<TextBox>(wizard, "_textAUN").Text = "2";
                    Ui.Get<TextBox>(wizard, "_textRIS").Text = "10";
                    wizard.Close();

                    Assert.True(form._dataManager.Save(), string.Join("; ", messages));

                    // parts highlighted while the parts window is hidden: shown, it lists them again and a paste colours their rows
                    foreach (DataGridViewRow row in parts.Rows)
                        form._highlighter.AddHighLight(((StreetPart)row.Tag).Overlay);
                    Ui.Get<ToolStripMenuItem>(control, "_itemAnalysisTools").DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Tag == form._formParts).PerformClick();
                    Assert.True(Ui.WaitFor(() => form._formParts.Visible && form._formParts._gvRight.Rows.Count == 2, 5000), "parts not listed");
                    Ui.Get<DataGridView>(form._formParts, "_gvLeft").SelectAll();
                    Clipboard.SetText("ZWAUN=3;");
                    form._formParts.ClipboardPasteSelected();
                    Assert.All(form._formParts._gvRight.Rows.Cast<DataGridViewRow>(), r => Assert.Equal(3, ((StreetPart)r.Tag).Condition.ZWAUN));
                }
                StreetPart saved = StreetSection.Load(Path.Combine(strWorkspace, "Streets", "MAIN", "1.xml")).StreetParts.Single(p => p.Name == "main-1");
                Assert.Equal(2, saved.Condition.ZWAUN);
                Assert.Equal(2.79, saved.Condition.ZWRIS, 2);
                Assert.Equal("tester", saved.LastEditedUser);
            }
            finally
            {
                MainWindowTests.CloseMainWindow(main);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// A workspace with config.xml and the road shapefile (three parts of Main Street in two
        /// sections, one of Side Street) in Shape/, named as the login's copy names it.
        /// </summary>
        private static string NewWorkspace()
        {
            string strSource = Path.Combine(Ui.NewFolder(), "roads.shp");
            var polygons = new List<Polygon>();
            var records = new List<IList<Triple<Type, string, object>>>();
            string[][] rows = { new[] { "main-1", "A", "1", "MAIN", "Main Street" }, new[] { "main-2", "A", "1", "MAIN", "Main Street" }, new[] { "main-3", "B", "2", "MAIN", "Main Street" }, new[] { "side-1", "C", "1", "SIDE", "Side Street" } };
            string[] columns = { "NAME", "COLOR", "SECTION", "STREETKEY", "STREETNAME" };
            for (int i = 0; i < rows.Length; i++)
            {
                double x = 350010 + 20 * i, y = 5600010;
                polygons.Add(GeometryFactory.Default.CreatePolygon(new[] { new Coordinate(x, y), new Coordinate(x, y + 8), new Coordinate(x + 18, y + 8), new Coordinate(x + 18, y), new Coordinate(x, y) }));
                records.Add(columns.Select((c, j) => new Triple<Type, string, object>(typeof(string), c, rows[i][j])).ToList());
            }
            Assert.True(ShapeFile.WritePolygonShape(strSource, polygons, false, records));

            string strWorkspace = Ui.NewFolder();
            new Configuration(true).Save(Path.Combine(strWorkspace, "config.xml"));
            Directory.CreateDirectory(Path.Combine(strWorkspace, "Shape"));
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(strSource), "roads.*"))
                File.Copy(file, Path.Combine(strWorkspace, "Shape", "do_not_replace_this.shp" + Path.GetExtension(file)));
            return strWorkspace;
        }
    }
}
