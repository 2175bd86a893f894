// Stand-in for DotSpatial.Projections (not served): a projection by EPSG code, handed on to ProjNET 2.0.
// ProjNET holds no EPSG table, so FromEpsgCode knows WGS 84 (4326), Web Mercator (3857, 900913),
// WGS 84 / UTM (326zz, 327zz), ETRS89 / UTM (258zz, taken as WGS 84 / UTM) and DHDN / Gauss-Krueger
// (31466-31469); other codes are read from a file "SRID.csv" ("srid;wkt" per line) beside the program.
using System;
using System.Globalization;
using System.IO;
using ProjNet.CoordinateSystems;
using ProjNet.IO.CoordinateSystems;

namespace DotSpatial.Projections
{
    public class ProjectionInfo
    {
        private const string DhdnGaussKruger =
            "PROJCS[\"DHDN / 3-degree Gauss-Kruger zone {0}\",GEOGCS[\"DHDN\",DATUM[\"Deutsches_Hauptdreiecksnetz\"," +
            "SPHEROID[\"Bessel 1841\",6377397.155,299.1528128,AUTHORITY[\"EPSG\",\"7004\"]],TOWGS84[598.1,73.7,418.2,0.202,0.045,-2.455,6.7]," +
            "AUTHORITY[\"EPSG\",\"6314\"]],PRIMEM[\"Greenwich\",0,AUTHORITY[\"EPSG\",\"8901\"]],UNIT[\"degree\",0.0174532925199433," +
            "AUTHORITY[\"EPSG\",\"9122\"]],AUTHORITY[\"EPSG\",\"4314\"]],PROJECTION[\"Transverse_Mercator\"]," +
            "PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",{1}],PARAMETER[\"scale_factor\",1]," +
            "PARAMETER[\"false_easting\",{2}],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1,AUTHORITY[\"EPSG\",\"9001\"]]," +
            "AUTHORITY[\"EPSG\",\"{3}\"]]";

        // WGS 84 / UTM as WKT with the projection's class name: ProjNET's own WGS84_UTM writes the
        // projection's name ("UTM32N") there, which its factory can't read back and transform.
        private const string WgsUtm =
            "PROJCS[\"WGS 84 / UTM zone {0}{1}\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563," +
            "AUTHORITY[\"EPSG\",\"7030\"]],AUTHORITY[\"EPSG\",\"6326\"]],PRIMEM[\"Greenwich\",0,AUTHORITY[\"EPSG\",\"8901\"]]," +
            "UNIT[\"degree\",0.0174532925199433,AUTHORITY[\"EPSG\",\"9122\"]],AUTHORITY[\"EPSG\",\"4326\"]],PROJECTION[\"Transverse_Mercator\"]," +
            "PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",{2}],PARAMETER[\"scale_factor\",0.9996]," +
            "PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",{3}],UNIT[\"metre\",1,AUTHORITY[\"EPSG\",\"9001\"]]," +
            "AXIS[\"Easting\",EAST],AXIS[\"Northing\",NORTH],AUTHORITY[\"EPSG\",\"{4}\"]]";

        internal ProjectionInfo(CoordinateSystem cs, int epsg)
        {
            CoordinateSystem = cs;
            EpsgCode = epsg;
        }

        /// <summary>The ProjNET coordinate system that does the work.</summary>
        public CoordinateSystem CoordinateSystem { get; private set; }

        public int EpsgCode { get; private set; }

        public static ProjectionInfo FromEpsgCode(int code)
        {
            CoordinateSystem cs = null;
            if (code == 4326)
                cs = GeographicCoordinateSystem.WGS84;
            else if (code == 3857 || code == 900913)
                cs = ProjectedCoordinateSystem.WebMercator;
            else if (code > 32600 && code <= 32660)
                cs = Utm(code - 32600, true, code);
            else if (code > 32700 && code <= 32760)
                cs = Utm(code - 32700, false, code);
            else if (code >= 25828 && code <= 25838)
                cs = Utm(code - 25800, true, code);
            else if (code >= 31466 && code <= 31469)
            {
                int zone = code - 31464;
                cs = Parse(string.Format(CultureInfo.InvariantCulture, DhdnGaussKruger, zone, zone * 3, zone * 1000000 + 500000, code));
            }
            else
            {
                string wkt = ReadSridFile(code);
                if (wkt != null) cs = Parse(wkt);
            }
            if (cs == null)
                throw new ArgumentOutOfRangeException(nameof(code), code, "Unknown EPSG code.");
            return new ProjectionInfo(cs, code);
        }

        private static CoordinateSystem Utm(int zone, bool north, int code)
        {
            // ETRS89 codes also come here, so their WKT gives the WGS 84 datum and ellipsoid while
            // the authority keeps the 258zz code. EPSG defines these systems on ETRS89 with the
            // GRS 1980 ellipsoid.
            return Parse(string.Format(CultureInfo.InvariantCulture, WgsUtm, zone, north ? "N" : "S", zone * 6 - 183, north ? 0 : 10000000, code));
        }

        private static CoordinateSystem Parse(string wkt)
        {
            return (CoordinateSystem)CoordinateSystemWktReader.Parse(wkt);
        }

        private static string ReadSridFile(int code)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SRID.csv");
            if (!File.Exists(file)) return null;
            string prefix = code.ToString(CultureInfo.InvariantCulture) + ";";
            foreach (string line in File.ReadLines(file))
            {
                if (line.StartsWith(prefix, StringComparison.Ordinal)) return line.Substring(prefix.Length);
            }
            return null;
        }

        public override string ToString()
        {
            return CoordinateSystem.Name;
        }
    }
}
