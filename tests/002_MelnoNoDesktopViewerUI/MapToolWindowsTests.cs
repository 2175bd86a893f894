/*
 * Two xUnit tests drive the map tool's dialogs. The first opens the properties form on a new
 * MapSettings, clicks the HQ-tiles check box, closes the form and checks that the setting was
 * written to that same object. The second writes a one-line shapefile into a folder and serves
 * that folder from a stub WMS server. It then opens the legend form for a WmsLayer pointed at the
 * server and waits for the legend's label and image.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CityViewer.XML.Tools;
using MelnoNo.DesktopViewer.UI.Tools.Map;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using Shared.ProxyClient.XML;
using SharpMap.Layers;
using Stubs.Servers;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>The map tool's dialogs: its properties and the legend of a web map service.</summary>
    public class MapToolWindowsTests
    {
        [Fact]
        public void PropertiesChangeTheImageQualityOfTheMapSettings()
        {
            var settings = new MapSettings();
            using (var form = new MapToolPropertiesForm(settings))
            {
                form.Show();
                Assert.Equal("Map tool properties", Ui.Get<Control>(form, "_lblTitle").Text);
                // The click is raised through the check box's OnClick, so the form's own click
                // handling runs rather than the test setting Checked directly.
                Ui.Call(Ui.Get<CheckBox>(form, "_checkRequestHqTiles"), "OnClick", System.EventArgs.Empty);
                form.Close();
                // The test expects Close alone, with no button pressed, to leave the result OK.
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            Assert.True(settings.RequestHqImageTiles);
        }

        [Fact]
        public void LegendShowsTheLegendOfTheServicesRootLayer()
        {
            string strFolder = Ui.NewFolder();
            var line = new Feature(new LineString(new[] { new Coordinate(9, 51), new Coordinate(9.01, 51.01) }), new AttributesTable { { "name", "road" } });
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(new[] { line }, Path.Combine(strFolder, "roads.shp"));
            // SettingsFilename is static, so each run gets its settings file in a new folder of
            // its own.
            ProxySettings.SettingsFilename = Path.Combine(Ui.NewFolder(), "ProxySettings.xml");
            var server = new WmsServer(0, strFolder);
            server.Start();
            try
            {
                // The URL takes the port from server.Port after Start, not the 0 passed to the
                // constructor.
                var layer = new WmsLayer("Current", "http://127.0.0.1:" + server.Port + "/wms", System.TimeSpan.FromHours(1), null, null);
                using (var form = new MapLegendForm(layer))
                {
                    form.Show();
                    var legends = Ui.Get<TableLayoutPanel>(form, "_tloLegends");
                    // The legend is polled rather than read at once, because its two controls
                    // appear only after the server answers.
                    Assert.True(Ui.WaitFor(() => legends.Controls.Count == 2));
                    Assert.Equal("default", legends.Controls.OfType<Label>().Single().Text);
                    var box = (PictureBox)legends.Controls.OfType<Panel>().Single().Controls[0];
                    Assert.NotNull(box.Image);
                }
            }
            finally
            {
                // Stopping in finally ends the server even when an assert fails.
                server.Stop();
            }
        }
    }
}
