using System;
using GeoUtility;
using GeoUtility.GeoSystem;

namespace Shared.Classes
{
    /// <summary>
    /// Turns projected coordinates (UTM, Gauss-Krüger) into WGS84 latitude and longitude in
    /// degrees, e.g. to compute the sun position for a place; hands on to GeoUtility's conversion.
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

        private static readonly Conversion Converter = new Conversion();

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
            else if (srid >= 32701 && srid <= 32760)
                pos = UtmToLbwGs84(x, y, srid - 32700, false);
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

        public static LbPos UtmToLbwGs84(double easting, double northing, int zone, bool bNorth = true)
        {
            return ToLbPos(Converter.Convert<UTM, Geographic>(new UTM(zone, bNorth ? "N" : "M", easting, northing)));
        }

        /// <summary>Gauss-Krüger Rechtswert/Hochwert (the first digit of the Rechtswert is the 3° strip).</summary>
        public static LbPos GkToLbwGs84(double rechtswert, double hochwert)
        {
            return ToLbPos(Converter.Convert<GaussKrueger, Geographic>(new GaussKrueger(rechtswert, hochwert)));
        }

        private static LbPos ToLbPos(Geographic geo)
        {
            return new LbPos(geo.Latitude, geo.Longitude);
        }
    }
}
