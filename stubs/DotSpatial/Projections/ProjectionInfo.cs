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
                cs = ProjectedCoordinateSystem.WGS84_UTM(code - 32600, true);
            else if (code > 32700 && code <= 32760)
                cs = ProjectedCoordinateSystem.WGS84_UTM(code - 32700, false);
            else if (code >= 25828 && code <= 25838)
                cs = ProjectedCoordinateSystem.WGS84_UTM(code - 25800, true);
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
