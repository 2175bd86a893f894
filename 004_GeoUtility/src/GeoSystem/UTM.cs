using System;
using System.Globalization;
using GeoUtility.GeoSystem.Base;
using GeoUtility.GeoSystem.Helper;

namespace GeoUtility.GeoSystem
{
    /// <summary>
    /// Universal Transverse Mercator coordinates on WGS84: zone (1-60), latitude band letter
    /// (C-X without I and O; N and above are north of the equator), easting and northing in metres.
    /// </summary>
    public class UTM : BaseSystem
    {
        internal const string Bands = "CDEFGHJKLMNPQRSTUVWX";
        internal const double Scale = 0.9996;
        internal const double FalseEasting = 500000;
        internal const double FalseNorthingSouth = 10000000;

        public UTM(int zone, string band, double east, double north)
        {
            if (zone < 1 || zone > 60)
            {
                throw new ArgumentOutOfRangeException("zone");
            }
            if (band == null || band.Length != 1 || Bands.IndexOf(band.ToUpperInvariant(), StringComparison.Ordinal) < 0)
            {
                throw new ArgumentException("Not a UTM latitude band: " + band, "band");
            }
            Zone = zone;
            Band = band.ToUpperInvariant();
            East = east;
            North = north;
        }

        public int Zone { get; private set; }

        public string Band { get; private set; }

        public double East { get; private set; }

        public double North { get; private set; }

        /// <summary>Whether the band lies north of the equator.</summary>
        internal bool IsNorth
        {
            get { return string.CompareOrdinal(Band, "N") >= 0; }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1} {2:F0} {3:F0}", Zone, Band, East, North);
        }

        public static explicit operator Geographic(UTM utm)
        {
            double a, f, lon, lat;
            Transformation.Ellipsoid(GeoDatum.WGS84, out a, out f);
            TransverseMercator.Inverse(a, f, Scale, utm.Zone * 6 - 183, utm.East - FalseEasting,
                utm.IsNorth ? utm.North : utm.North - FalseNorthingSouth, out lon, out lat);
            return new Geographic(lon, lat);
        }

        /// <summary>
        /// The 100 km square's letters: the column letter runs A-H, J-R, S-Z in zones 1, 2, 3 (and
        /// so on), the row letter A-V repeats every 2000 km and starts at F in even zones.
        /// </summary>
        public static explicit operator MGRS(UTM utm)
        {
            int col = (int)Math.Floor(utm.East / 100000);
            int row = (int)Math.Floor(utm.North / 100000);
            if (col < 1 || col > 8)
            {
                throw new ArgumentOutOfRangeException("utm", "Easting outside the zone: " + utm.East);
            }
            char colLetter = MGRS.ColumnLetters[(utm.Zone - 1) % 3 * 8 + col - 1];
            char rowLetter = MGRS.RowLetters[(row + (utm.Zone % 2 == 0 ? 5 : 0)) % 20];
            return new MGRS(utm.Zone, utm.Band, new string(new[] { colLetter, rowLetter }),
                utm.East - col * 100000, utm.North - row * 100000);
        }

        public static explicit operator GaussKrueger(UTM utm)
        {
            return (GaussKrueger)(Geographic)utm;
        }

        public static explicit operator MapService(UTM utm)
        {
            return (MapService)(Geographic)utm;
        }
    }
}
