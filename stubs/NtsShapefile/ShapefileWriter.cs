// Stand-in for ShapefileWriter of NetTopologySuite 1.x's shapefile package (not served for
// NetTopologySuite 2): writes geometries to .shp/.shx (and a .dbf numbering the records),
// handing on to NetTopologySuite.IO.Esri.Shapefile.
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;

namespace NetTopologySuite.IO
{
    public class ShapefileWriter
    {
        private readonly GeometryFactory _factory;

        public ShapefileWriter(GeometryFactory factory)
        {
            _factory = factory;
        }

        /// <summary>Writes each part of the geometry as one record.</summary>
        public void Write(string filename, Geometry geometry)
        {
            WriteGeometryCollection(filename, geometry);
        }

        public static void WriteGeometryCollection(string filename, Geometry geometries)
        {
            var features = Enumerable.Range(0, geometries.NumGeometries)
                .Select(i => (IFeature)new Feature(geometries.GetGeometryN(i), new AttributesTable { { "ID", i } }));
            Esri.Shapefile.WriteAllFeatures(features, filename);
        }
    }
}
