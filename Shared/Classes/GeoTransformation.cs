using System;

namespace Shared.Classes
{
    /// <summary>
    /// Turns projected coordinates (UTM on GRS80/WGS84, Gauss-Krüger on Bessel) into geographic
    /// latitude and longitude in degrees, e.g. to compute the sun position for a place. The datum
    /// shift between Bessel and WGS84 (some 100 m) is left out.
    /// </summary>
    public static class GeoTransformation
    {
        /// <summary>A geographic position in degrees; 0/0 stands for "not set".</summary>
        public class LbPos
        {
            public double Lat;
            public double Lon;

            public LbPos()
            {
            }

            public LbPos(double lat, double lon)
            {
                Lat = lat;
                Lon = lon;
            }

            public bool IsValid
            {
                get { return Lat != 0d || Lon != 0d; }
            }

            public override string ToString()
            {
                return Lat + "," + Lon;
            }
        }

        private const double GRS80_A = 6378137.0;
        private const double GRS80_F = 1 / 298.257222101;
        private const double BESSEL_A = 6377397.155;
        private const double BESSEL_F = 1 / 299.1528128;

        /// <summary>
        /// A location in the current SRID (<see cref="Location.SRID"/>) as latitude/longitude;
        /// returns false and an unset position for an SRID that is not UTM or Gauss-Krüger.
        /// </summary>
        public static bool LocationToLbwGs84(Location loc, out LbPos pos)
        {
            pos = new LbPos();
            if (loc == null)
                return false;
            GeoVector3 geo = loc.Geo;
            double x = (double)geo.X;
            double y = (double)geo.Y;
            int srid = Location.SRID;
            if (srid >= 25828 && srid <= 25838)
                pos = UtmToLbwGs84(x, y, srid - 25800);
            else if (srid >= 32601 && srid <= 32660)
                pos = UtmToLbwGs84(x, y, srid - 32600);
            else if (srid >= 31466 && srid <= 31469)
                pos = GkToLbwGs84(x, y);
            else
                return false;
            return true;
        }

        /// <summary>UTM easting/northing (zone 32 unless the easting carries its zone in front, as 32500000 does).</summary>
        public static LbPos UtmToLbwGs84(double easting, double northing)
        {
            int zone = 32;
            if (easting >= 1000000d)
            {
                zone = (int)(easting / 1000000d);
                easting -= zone * 1000000d;
            }
            return UtmToLbwGs84(easting, northing, zone);
        }

        public static LbPos UtmToLbwGs84(double easting, double northing, int zone)
        {
            double lon0 = zone * 6d - 183d;
            return InverseTransverseMercator(easting - 500000d, northing, lon0, 0.9996, GRS80_A, GRS80_F);
        }

        /// <summary>Gauss-Krüger Rechtswert/Hochwert; the first digit of the Rechtswert is the zone (3° strips).</summary>
        public static LbPos GkToLbwGs84(double rechtswert, double hochwert)
        {
            int zone = (int)(rechtswert / 1000000d);
            double lon0 = zone * 3d;
            return InverseTransverseMercator(rechtswert - zone * 1000000d - 500000d, hochwert, lon0, 1.0, BESSEL_A, BESSEL_F);
        }

        private static LbPos InverseTransverseMercator(double x, double y, double lon0Deg, double k0, double a, double f)
        {
            double e2 = f * (2 - f);
            double ep2 = e2 / (1 - e2);
            double m = y / k0;
            double mu = m / (a * (1 - e2 / 4 - 3 * e2 * e2 / 64 - 5 * e2 * e2 * e2 / 256));
            double e1 = (1 - Math.Sqrt(1 - e2)) / (1 + Math.Sqrt(1 - e2));
            double phi1 = mu
                + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                + (151 * Math.Pow(e1, 3) / 96) * Math.Sin(6 * mu)
                + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * mu);
            double sin1 = Math.Sin(phi1), cos1 = Math.Cos(phi1), tan1 = Math.Tan(phi1);
            double n1 = a / Math.Sqrt(1 - e2 * sin1 * sin1);
            double t1 = tan1 * tan1;
            double c1 = ep2 * cos1 * cos1;
            double r1 = a * (1 - e2) / Math.Pow(1 - e2 * sin1 * sin1, 1.5);
            double d = x / (n1 * k0);
            double lat = phi1 - (n1 * tan1 / r1) * (d * d / 2
                - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * ep2) * Math.Pow(d, 4) / 24
                + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * ep2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);
            double lon = (d - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * ep2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cos1;
            return new LbPos(lat * 180d / Math.PI, lon0Deg + lon * 180d / Math.PI);
        }
    }
}
