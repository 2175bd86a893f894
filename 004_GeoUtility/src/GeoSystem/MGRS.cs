using System;
using System.Globalization;
using GeoUtility.GeoSystem.Base;
using GeoUtility.GeoSystem.Helper;

namespace GeoUtility.GeoSystem
{
    /// <summary>
    /// Military Grid Reference System: UTM zone and latitude band, the two letters of the 100 km
    /// square, and easting and northing in metres within that square.
    /// </summary>
    public class MGRS : BaseSystem
    {
        internal const string ColumnLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        internal const string RowLetters = "ABCDEFGHJKLMNPQRSTUV";

        public MGRS(int zone, string band, string digraph, double east, double north)
        {
            if (digraph == null || digraph.Length != 2
                || ColumnLetters.IndexOf(char.ToUpperInvariant(digraph[0])) < 0
                || RowLetters.IndexOf(char.ToUpperInvariant(digraph[1])) < 0)
            {
                throw new ArgumentException("Not a 100 km square: " + digraph, "digraph");
            }
            // the zone and band are checked as those of UTM
            UTM h_utm = new UTM(zone, band, 0, 0);
            Zone = zone;
            Band = h_utm.Band;
            Digraph = digraph.ToUpperInvariant();
            East = east;
            North = north;
        }

        public int Zone { get; private set; }

        public string Band { get; private set; }

        public string Digraph { get; private set; }

        public double East { get; private set; }

        public double North { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1} {2} {3:00000} {4:00000}",
                Zone, Band, Digraph, Math.Floor(East), Math.Floor(North));
        }

        /// <summary>
        /// Undoes the lettering; the row letters repeat every 2000 km, so the northing is the one
        /// that falls into the latitude band.
        /// </summary>
        public static explicit operator UTM(MGRS mgrs)
        {
            int col = ColumnLetters.IndexOf(mgrs.Digraph[0]) - (mgrs.Zone - 1) % 3 * 8;
            if (col < 0 || col > 7)
            {
                throw new ArgumentException("Column letter " + mgrs.Digraph[0] + " is not used in zone " + mgrs.Zone);
            }
            int row = (RowLetters.IndexOf(mgrs.Digraph[1]) - (mgrs.Zone % 2 == 0 ? 5 : 0) + 20) % 20;
            double east = (col + 1) * 100000 + mgrs.East;
            double north = row * 100000 + mgrs.North;

            // northing of the band's southern edge on the central meridian, less a margin for the
            // edges of the zone (a band is at most 12°, well below the 2000 km cycle)
            double a, f, x, y;
            double lat = -80 + 8 * UTM.Bands.IndexOf(mgrs.Band, StringComparison.Ordinal);
            Transformation.Ellipsoid(GeoDatum.WGS84, out a, out f);
            TransverseMercator.Forward(a, f, UTM.Scale, 0, 0, lat, out x, out y);
            double min = (lat < 0 ? y + UTM.FalseNorthingSouth : y) - 100000;
            while (north < min)
            {
                north += 2000000;
            }
            return new UTM(mgrs.Zone, mgrs.Band, east, north);
        }

        public static explicit operator Geographic(MGRS mgrs)
        {
            return (Geographic)(UTM)mgrs;
        }

        public static explicit operator GaussKrueger(MGRS mgrs)
        {
            return (GaussKrueger)(Geographic)(UTM)mgrs;
        }

        public static explicit operator MapService(MGRS mgrs)
        {
            return (MapService)(Geographic)(UTM)mgrs;
        }
    }
}
