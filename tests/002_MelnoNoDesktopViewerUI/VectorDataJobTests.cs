using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CityViewer.XML.Tools;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.DesktopRuntime.Services.Feature;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools;
using MelnoNo.DesktopViewer.UI.Tools.Map;
using MelnoNo.DesktopViewer.UI.Tools.VectorData;
using Shared.Classes;
using Shared.UI.Controls.TreeGridView;
using SharpMap.Forms;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// The vector data job in the main window with the sample model open: two layers of a
    /// SpatiaLite database (points and polygons) join the layer grid with their colour cells, and
    /// once the feature service has made them, the layer tool gives them their properties and
    /// their features are built.
    /// </summary>
    public class VectorDataJobTests
    {
        [Fact]
        public void AddedLayersAreListedStyledAndTheirFeaturesBuilt()
        {
            var messages = new List<string>();
            CityViewerForm main = null;
            ThreadExceptionEventHandler onThreadException = (s, e) => messages.Add(e.Exception.ToString());
            Application.ThreadException += onThreadException;
            Spatialite.Init(0);
            try
            {
                main = MainWindowTests.OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                using (new Ui.DialogWatcher(f => { if (f is WeifenLuo.WinFormsUI.Docking.DockContent) return false; messages.Add(f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text))); return true; }))
                {
                    MainWindowTests.LoadModelAndWait(control, MainWindowTests.SampleModel);
                    // a project file, as Save project as names it, with the database in its vector data folder, as Add copies it there
                    TemplateToolWindow.Project = new CityViewer.XML.Projects.CityViewerProject { Filename = Path.Combine(Ui.NewFolder(), "vec.cvp") };
                    string strDb = WriteDatabase(Path.Combine(TemplateToolWindow.GetProjectPath(), "vectordata"));
                    var form = Ui.Get<VectorDataForm>(control, "_formVectorData");
                    var svc = Ui.Get<FeatureService>(form, "_svcFeature");
                    Assert.NotNull(svc);

                    // the layers as the add dialog hands them over, then the grid as the add rebuilds it
                    var settings = Ui.Get<VectorDataSettings>(form, "_settings");
                    var trees = new VectorDataSettings.LayerWrapper { Name = "trees", Title = "trees", Source = strDb, Type = FEATURE_SOURCE_TYPE.DATABASE, ColorRed = 255, ColorAlpha = 255, Visible3D = true, GeometryVisible = true };
                    var roads = new VectorDataSettings.LayerWrapper { Name = "roads", Title = "roads", Source = strDb, Type = FEATURE_SOURCE_TYPE.DATABASE, ColorRed = 0, ColorGreen = 0, ColorBlue = 255, ColorAlpha = 255, Visible3D = true, GeometryVisible = true };
                    settings.Layers.Add(trees);
                    settings.Layers.Add(roads);
                    Ui.Call(form, "UpdateLayerGrid");
                    var grid = Ui.Get<TreeGridView>(form, "_gvLayers");
                    Assert.True(grid.Rows.Count == 3, "rows: " + grid.Rows.Count + "; " + string.Join("; ", messages));
                    var treesRow = grid.Rows.Cast<DataGridViewRow>().Single(r => r.Tag == trees);
                    Assert.Equal("trees", treesRow.Cells[1].Value);
                    Assert.Equal(Color.FromArgb(255, 255, 0, 0), treesRow.Cells[2].Style.BackColor);

                    // the feature layers, made as the loaded model's layers are; the layer tool styles them
                    int iCreated = 0;
                    svc.FeatureLayerCreated += (name, source, index) => iCreated++;
                    foreach (var l in new[] { trees, roads })
                        svc.CreateFeatureLayerAsync(l.Name, strDb, LayerDataManager.GetLayerAttributes(strDb, l.Name), null, null, null, null, null, null, l.Type, string.Empty, false);
                    Assert.True(Ui.WaitFor(() => iCreated == 2, 20000), "layers made: " + iCreated);
                    Ui.WaitFor(() => false, 300);
                    var layers = Ui.Get<IList>(Ui.Get<object>(svc, "_tool"), "m_vecLayers").Cast<FeatureLayer>().ToList();
                    Assert.Equal(Color.FromArgb(255, 0, 0, 255).ToArgb(), layers.Single(l => l.Name == "roads").Color.ToArgb());

                    // every feature becomes an overlay: spheres for the trees, filled polygons for the roads
                    Func<FeatureLayer, int> built = l => { l.QueryFeatureOverlays(0, 1e7, 0, 1e7, new List<Overlay>()); return Ui.Get<IDictionary>(l, "m_mapFeatures").Count; };
                    Assert.True(Ui.WaitFor(() => built(layers.Single(l => l.Name == "trees")) == 3 && built(layers.Single(l => l.Name == "roads")) == 2, 20000),
                        "features: " + string.Join(", ", layers.Select(l => l.Name + " " + Ui.Get<IDictionary>(l, "m_mapFeatures").Count)));

                    // Tools > Map draws both layers; the main window stays usable
                    var map = Ui.Get<MapForm>(control, "_formMap");
                    Ui.Get<ToolStripMenuItem>(control, "_itemSearchTools").DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Tag == map).PerformClick();
                    Assert.True(Ui.WaitFor(() => map.Visible && map.IsMapReady, 10000), "map not shown");
                    Ui.WaitFor(() => false, 1000);
                    Assert.True(messages.Count == 0 && main.Enabled, string.Join("; ", messages));
                    Assert.Equal(2, Ui.Get<MapBox>(map, "_mapBox").Map.Layers.Count);
                    // the map's Properties label leaves the zoom buttons free
                    Assert.False(Ui.Get<ToolStrip>(map, "_stripExport").Bounds.IntersectsWith(Ui.Get<ToolStrip>(map, "_stripZoom").Bounds));

                    // a click on the trees' Visible box, as Mono's grid handles it, hides the layer in 3D
                    grid.CurrentCell = treesRow.Cells[0];
                    Ui.Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(0, treesRow.Index));
                    Assert.False(trees.Visible3D || layers.Single(l => l.Name == "trees").IsVisible);

                    // a layer whose table the database lacks cannot be made and leaves the settings
                    var ghost = new VectorDataSettings.LayerWrapper { Name = "ghost", Title = "ghost", Source = strDb, Type = FEATURE_SOURCE_TYPE.DATABASE };
                    settings.Layers.Add(ghost);
                    svc.CreateFeatureLayerAsync(ghost.Name, strDb, new List<Pair<string, int>>(), null, null, null, null, null, null, ghost.Type, string.Empty, false);
                    Assert.True(Ui.WaitFor(() => !settings.Layers.Contains(ghost), 10000), "failed layer kept");
                }
            }
            finally
            {
                Application.ThreadException -= onThreadException;
                MainWindowTests.CloseMainWindow(main);
                Spatialite.Cleanup();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>A SpatiaLite database near the sample model: three trees (points) and two road parts (polygons).</summary>
        private static string WriteDatabase(string strFolder)
        {
            Directory.CreateDirectory(strFolder);
            string path = Path.Combine(strFolder, "vec.sqlite");
            using (SQLiteConnection con = SpatialiteUtils.CreateConnection("Data Source=" + path))
            using (SQLiteCommand cmd = con.CreateCommand())
            {
                foreach (string sql in new[]
                {
                    "SELECT InitSpatialMetadata(1);",
                    "CREATE TABLE trees (PK_UID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT);",
                    "SELECT AddGeometryColumn('trees', 'geom', -1, 'POINT', 'XY');",
                    "INSERT INTO trees (name, geom) VALUES ('oak', GeomFromText('POINT(350060 5599990)', -1)), ('beech', GeomFromText('POINT(350120 5600020)', -1)), ('lime', GeomFromText('POINT(350080 5600060)', -1));",
                    "CREATE TABLE roads (PK_UID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT);",
                    "SELECT AddGeometryColumn('roads', 'geom', -1, 'POLYGON', 'XY');",
                    "INSERT INTO roads (name, geom) VALUES ('main-1', GeomFromText('POLYGON((350050 5599980, 350050 5599988, 350068 5599988, 350068 5599980, 350050 5599980))', -1)), ('main-2', GeomFromText('POLYGON((350070 5599980, 350070 5599988, 350088 5599988, 350088 5599980, 350070 5599980))', -1));",
                })
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            return path;
        }
    }
}
