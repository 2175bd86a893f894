using System;
using System.Globalization;
using GeoUtility.GeoSystem.Base;
using GeoUtility.GeoSystem.Helper;

namespace GeoUtility.GeoSystem
{
    /// <summary>
    /// Gauss-Krüger coordinates on the Potsdam datum (Bessel ellipsoid) in 3° meridian strips:
    /// the easting (Rechtswert) starts with the strip's number (central meridian / 3°) followed by
    /// the distance from the central meridian plus 500000 m; the northing (Hochwert) is the distance
    /// from the equator.
    /// </summary>
    public class GaussKrueger : BaseSystem
    {
        public GaussKrueger(double east, double north)
        {
            East = east;
            North = north;
        }

        public double East { get; private set; }

        public double North { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:F2} {1:F2}", East, North);
        }

        /// <summary>
        /// Inverse projection on the strip named by the easting, then the shift to WGS84.
        /// </summary>
        public static explicit operator Geographic(GaussKrueger gk)
        {
            if (gk.East < 0)
            {
                throw new ArgumentOutOfRangeException("gk", "A Gauss-Krüger easting is positive: " + gk.East);
            }
            int zone = (int)Math.Floor(gk.East / 1000000);
            double a, f, lon, lat;
            Transformation.Ellipsoid(GeoDatum.Potsdam, out a, out f);
            TransverseMercator.Inverse(a, f, 1.0, zone * 3, gk.East - zone * 1000000 - 500000, gk.North, out lon, out lat);
            Transformation.Shift(GeoDatum.Potsdam, GeoDatum.WGS84, ref lon, ref lat);
            return new Geographic(lon, lat);
        }

        public static explicit operator UTM(GaussKrueger gk)
        {
            return (UTM)(Geographic)gk;
        }

        public static explicit operator MGRS(GaussKrueger gk)
        {
            return (MGRS)(Geographic)gk;
        }

        public static explicit operator MapService(GaussKrueger gk)
        {
            return (MapService)(Geographic)gk;
        }
    }
}
