/*
 * Writes shapefiles through the static ShapeFile writers and reads them back through a ShapeFile
 * instance, checking the shape type, record and field counts, attribute values and coordinates.
 * Each test gets its own temporary folder, made in the constructor and deleted with everything in
 * it in Dispose. One test deletes the .shx index to check that the reader refuses the shape.
 * Another links two panorama pictures and checks that their export holds one line record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Panorama;
using NetTopologySuite.Geometries;
using Shared.Classes;
using Xunit;

namespace Tests.MelnoNoBasicRuntime
{
    /// <summary>
    /// The overlay shapefile export and import: ShapeFile writes a shapefile with its attribute
    /// table and reads it back (through the MapTools.ShapeLib stand-in); the panorama links are
    /// exported as lines into the folder given.
    /// </summary>
    public class ShapeFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, and the 32 hex digits of the "N" format give
        /// each one its own folder, so tests never see each other's files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p001-shape-" + Guid.NewGuid().ToString("N"));

        public ShapeFileTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the files written beside each .shp, such as its
            // .shx index.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void PolygonWithAttributesIsReadBack()
        {
            string file = Path.Combine(_dir, "houses.shp");
            // The first coordinate is repeated at the end to close the ring, so the four points
            // make a triangle; each vertex has its own Z, 1, 2, 3, 1, which is checked after
            // reading.
            var ring = new[] { new CoordinateZ(0, 0, 1), new CoordinateZ(10, 0, 2), new CoordinateZ(10, 10, 3), new CoordinateZ(0, 0, 1) };
            var polygon = GeometryFactory.Default.CreatePolygon(ring);
            // Each Triple holds a field type, a field name and a value; the list is one attribute
            // row with three columns, so FieldCount is expected to be 3.
            var record = new List<Triple<Type, string, object>>
            {
                new Triple<Type, string, object>(typeof(string), "NAME", "house"),
                new Triple<Type, string, object>(typeof(int), "FLOORS", 3),
                new Triple<Type, string, object>(typeof(double), "HEIGHT", 12.5),
            };

            // The list of records holds one entry, for the one polygon.
            Assert.True(ShapeFile.WritePolygonShape(file, new List<Polygon> { polygon }, true, new List<IList<Triple<Type, string, object>>> { record }));

            using (var shape = new ShapeFile(file))
            {
                Assert.Equal(ShapeFile.ShapeType.Polygon, shape.Type);
                Assert.Equal(1, shape.RecordCount);
                Assert.Equal(3, shape.FieldCount);
                Assert.Equal("house", shape.GetValue(0, shape.GetColumnIndex("NAME")));
                Assert.Equal(3, shape.GetValue(0, shape.GetColumnIndex("FLOORS")));
                // Compared to 3 decimal places, so a small rounding in the attribute table's
                // number field still passes.
                Assert.Equal(12.5, (double)shape.GetValue(0, shape.GetColumnIndex("HEIGHT")), 3);
                double[] x, y, z;
                int[] parts;
                // x receives all four ring vertices, including the closing repeat, so it reads 0,
                // 10, 10, 0.
                shape.GetGeomCoordinates(0, out x, out y, out z, out parts);
                Assert.Equal(new double[] { 0, 10, 10, 0 }, x);
                Assert.Equal(new double[] { 1, 2, 3, 1 }, z);
            }
        }

        [Fact]
        public void ShapeWithoutIndexFileIsRefused()
        {
            string file = Path.Combine(_dir, "lines.shp");
            var line = GeometryFactory.Default.CreateLineString(new[] { new Coordinate(0, 0), new Coordinate(5, 5) });
            Assert.True(ShapeFile.WriteLineShape(file, new List<LineString> { line }, false, null));
            // ChangeExtension turns lines.shp into lines.shx, so only the index is removed and the
            // .shp stays.
            File.Delete(Path.ChangeExtension(file, ".shx"));

            // Assert.Throws matches the exact type Exception, not a subclass.
            var e = Assert.Throws<Exception>(() => new ShapeFile(file));
            Assert.Contains("Missing .shx", e.Message);
        }

        [Fact]
        public void PanoramaLinksAreWrittenToTheGivenFolder()
        {
            var first = new PictureMeta(0) { PositionX = 0, PositionY = 0 };
            var second = new PictureMeta(1) { PositionX = 5, PositionY = 5 };
            // Only the first picture has a neighbour, so one link and therefore one line record is
            // expected.
            first.NextNeighbour = second;
            var meta = new PanoramaMetaData { _Pictures = new[] { first, second } };

            PanoramaMetaData.SavePanoramaMetadataAsConnectedLineShape(meta, Path.Combine(_dir, "links.shp"));

            using (var shape = new ShapeFile(Path.Combine(_dir, "links.shp")))
                Assert.Equal(1, shape.RecordCount);
        }

        [Fact]
        public void PolygonWithAHoleIsReadBack()
        {
            string file = Path.Combine(_dir, "yard.shp");
            var shell = GeometryFactory.Default.CreateLinearRing(new[] { new Coordinate(0, 0), new Coordinate(10, 0), new Coordinate(10, 10), new Coordinate(0, 10), new Coordinate(0, 0) });
            // The hole is a closed triangle inside the 10 by 10 shell.
            var hole = GeometryFactory.Default.CreateLinearRing(new[] { new Coordinate(4, 4), new Coordinate(6, 4), new Coordinate(6, 6), new Coordinate(4, 4) });
            var polygon = GeometryFactory.Default.CreatePolygon(shell, new[] { hole });
            Assert.True(ShapeFile.WritePolygonShape(file, new List<Polygon> { polygon }, false, null));

            using (var shape = new ShapeFile(file))
            {
                var read = (Polygon)shape.GetGeometryCollection(0).Geometries[0];
                // The envelope is the bounding box of the shell, 10 × 10 = 100; the hole does not
                // reduce it.
                Assert.Equal(100, read.EnvelopeInternal.Area, 3);
                Assert.True(read.Shell.IsClosed);
            }
        }
    }
}
