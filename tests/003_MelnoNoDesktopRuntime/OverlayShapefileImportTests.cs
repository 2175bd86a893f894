using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Overlays.Import;
using MelnoNo.BasicRuntime.Services;
using NetTopologySuite.Geometries;
using Shared.Classes;
using Shared.XML.CompactCityFeature;
using Xunit;

namespace Tests.DesktopRuntime
{
    /// <summary>
    /// A shapefile of two polygons imported with the import dialog's default settings (groups not
    /// exploded) through the overlay service: the whole file becomes one feature overlay.
    /// </summary>
    public class OverlayShapefileImportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p003-shpimport-" + Guid.NewGuid().ToString("N"));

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

        /// <summary>Writes two tilted polygons, together 10 wide and 6 deep.</summary>
        internal static string WriteShapefile(string dir)
        {
            Directory.CreateDirectory(dir);
            string shp = Path.Combine(dir, "parcels.shp");
            var polygons = new List<Polygon>
            {
                GeometryFactory.Default.CreatePolygon(new[] { new CoordinateZ(0, 0, 0), new CoordinateZ(4, 0, 0), new CoordinateZ(4, 6, 4), new CoordinateZ(0, 6, 4), new CoordinateZ(0, 0, 0) }),
                GeometryFactory.Default.CreatePolygon(new[] { new CoordinateZ(6, 0, 0), new CoordinateZ(10, 0, 0), new CoordinateZ(10, 6, 4), new CoordinateZ(6, 6, 4), new CoordinateZ(6, 0, 0) }),
            };
            var data = polygons.Select(p => (IList<Triple<Type, string, object>>)new List<Triple<Type, string, object>> { new Triple<Type, string, object>(typeof(string), "NAME", "parcel") }).ToList();
            Assert.True(ShapeFile.WritePolygonShape(shp, polygons, true, data));
            return shp;
        }

        /// <summary>Imports the file as the overlay form's Import button does and waits for the worker.</summary>
        internal static OverlayImportInfo Import(OverlayService svc, string file, string name)
        {
            OverlayImportInfo info = null;
            using (var done = new ManualResetEvent(false))
            {
                EventHandler<EventArgs<OverlayImportInfo>> handler = (s, e) => { info = e.Value; done.Set(); };
                svc.ImportFinished += handler;
                svc.BeginImportFromFile(file, name, 10f, true, false);
                Assert.True(done.WaitOne(30000));
                svc.ImportFinished -= handler;
            }
            return info;
        }

        [Fact]
        public void ShapefileImportWithDefaultSettingsGivesOneOverlay()
        {
            string shp = WriteShapefile(_dir);
            OpenedDesktopModel.Run(_dir, new[] { ModelPermission.OVERLAY }, runtime =>
            {
                var svc = runtime.ServiceManager.ActivateService<OverlayService>();
                OverlayImportInfo info = Import(svc, shp, "parcels");

                Assert.Null(info.Exception);
                var overlay = Assert.IsAssignableFrom<SimpleFeatureOverlay>(info.Overlays.Single());
                Assert.Equal(10f, overlay.BoundingBox.Width, 3);
                Assert.Equal(6f, overlay.BoundingBox.Depth, 3);
                // the service manages it as a user overlay, which the overlay form lists and saves
                Assert.Contains(overlay, svc.Overlays[overlay.Prototype]);
            });
        }
    }
}
