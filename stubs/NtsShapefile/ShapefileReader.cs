// Stand-in for ShapefileReader of NetTopologySuite 1.x's shapefile package (not served for
// NetTopologySuite 2): reads all geometries of a shapefile, handing on to
// NetTopologySuite.IO.Esri.Shapefile.
using NetTopologySuite.Geometries;

namespace NetTopologySuite.IO
{
    public class ShapefileReader
    {
        private readonly string _path;

        public ShapefileReader(string filename)
        {
            _path = filename;
        }

        /// <summary>Every record's geometry, in file order.</summary>
        public GeometryCollection ReadAll()
        {
            Geometry[] geometries = Esri.Shapefile.ReadAllGeometries(_path);
            return GeometryFactory.Default.CreateGeometryCollection(geometries);
        }
    }
}
