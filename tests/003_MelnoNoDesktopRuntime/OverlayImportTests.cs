using System;
using System.IO;
using System.Linq;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Overlays.Import;
using MelnoNo.BasicRuntime.Services;
using Microsoft.Xna.Framework.Graphics;
using Shared.XML.CompactCityFeature;
using Xunit;

namespace Tests.DesktopRuntime
{
    /// <summary>
    /// WKT and XYZ files imported as overlays into the opened small model, through the overlay
    /// service whose importers the desktop runtime's service manager registers.
    /// </summary>
    public class OverlayImportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p003-import-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }

        private void Import(string[] files, Action<OverlayImportInfo[]> check)
        {
            OpenedDesktopModel.Run(_dir, new[] { ModelPermission.OVERLAY }, runtime =>
            {
                Assert.NotNull(runtime.ServiceManager.ActivateService<OverlayService>());
                // the overlay service imports on a worker thread through this same call
                check(files.Select((file, i) => runtime.Model.OverlayManager.ImportOverlay(file, "import" + i, Color.Orange, false, 10, false, false)).ToArray());
            });
        }

        [Fact]
        public void WktAndXyzFilesBecomeFeatureOverlays()
        {
            Directory.CreateDirectory(_dir);
            string wkt = Path.Combine(_dir, "shapes.wkt");
            File.WriteAllLines(wkt, new[] { "POLYGON ((1 1, 9 1, 9 9, 1 9, 1 1))", "", "LINESTRING (1 1, 5 5, 9 1)" });
            string xyz = Path.Combine(_dir, "terrain.xyz");
            File.WriteAllLines(xyz, new[] { "# x;y;z", "1;1;5", "9;1;6", "9;9;7", "1;9;8", "5;5;9", "3;3;0" });

            Import(new[] { wkt, xyz }, infos =>
            {
                // one overlay per WKT line: the square's polygon (8 x 8) and the two-segment line
                Assert.Null(infos[0].Exception);
                Assert.Equal(2, infos[0].Overlays.Count);
                var square = Assert.IsType<PolygonalFeatureOverlay>(infos[0].Overlays[0]);
                Assert.Equal(8f, square.BoundingBox.Width, 3);
                Assert.Equal(8f, square.BoundingBox.Depth, 3);
                var line = Assert.IsType<LineFeatureOverlay>(infos[0].Overlays[1]);
                Assert.Equal(2, line.Prototype.Parts.Values.Single().Single().PrimitiveCount);

                // the XYZ points are triangulated into one overlay; the point of height 0 is left
                // out; the default style stands each triangle's walls on the height of the first
                // triangle's first corner, (1, 9, 8)
                Assert.Null(infos[1].Exception);
                var terrain = Assert.IsType<PolygonalFeatureOverlay>(infos[1].Overlays.Single());
                Assert.Equal(8f, terrain.BoundingBox.Width, 3);
                Assert.Equal(8f, terrain.BoundingBox.Depth, 3);
                Assert.Equal(8m, terrain.BoundingBox.LeftLowerFront.Geo.Z);
            });
        }

        /// <summary>
        /// A height grid of 3 points north by 2 east, made through the overlay service: a height
        /// set at the last point north of the last column east is read back there, and only there.
        /// </summary>
        [Fact]
        public void HeightsOfAGridWithMorePointsNorthThanEastAreKeptPerPoint()
        {
            OpenedDesktopModel.Run(_dir, new[] { ModelPermission.OVERLAY }, runtime =>
            {
                var svc = runtime.ServiceManager.ActivateService<OverlayService>();
                var lowerLeft = new Shared.Classes.Location(new Shared.Classes.GeoVector3(0m, 0m, 0m));
                var upperRight = new Shared.Classes.Location(new Shared.Classes.GeoVector3(10m, 20m, 0m));
                RasterOverlay grid = svc.CreateRaster(lowerLeft, upperRight, 3, 2, "grid", System.Drawing.Color.Green, 1f);

                grid.SetHeight(1, 2, 7f);
                Assert.Equal(7f, grid.GetHeight(1, 2));
                Assert.Equal(0f, grid.GetHeight(0, 2));
                Assert.Equal(0f, grid.GetHeight(1, 1));
            });
        }
    }
}
