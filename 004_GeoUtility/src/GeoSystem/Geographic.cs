using System;
using System.Globalization;
using GeoUtility.GeoSystem.Base;
using GeoUtility.GeoSystem.Helper;

namespace GeoUtility.GeoSystem
{
    /// <summary>
    /// Geographic coordinates on the WGS84 datum, in decimal degrees (east and north positive).
    /// </summary>
    public class Geographic : BaseSystem
    {
        public Geographic(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public double Longitude { get; private set; }

        public double Latitude { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:F6} {1}, {2:F6} {3}",
                Math.Abs(Latitude), Latitude < 0 ? "S" : "N", Math.Abs(Longitude), Longitude < 0 ? "W" : "E");
        }

        /// <summary>
        /// UTM zone (with the exceptions of south-west Norway and Svalbard), latitude band and
        /// transverse Mercator coordinates; UTM covers 80° S to 84° N.
        /// </summary>
        public static explicit operator UTM(Geographic geo)
        {
            double lon = geo.Longitude, lat = geo.Latitude;
            if (lat < -80 || lat > 84)
            {
                throw new ArgumentOutOfRangeException("geo", "UTM covers latitudes from 80° S to 84° N.");
            }
            int zone = (int)Math.Floor((lon + 180) / 6) % 60 + 1;
            if (zone <= 0)
            {
                zone += 60;
            }
            if (lat >= 56 && lat < 64 && lon >= 3 && lon < 12)
            {
                zone = 32;
            }
            else if (lat >= 72 && lon >= 0 && lon < 42)
            {
                zone = lon < 9 ? 31 : lon < 21 ? 33 : lon < 33 ? 35 : 37;
            }
            string band = UTM.Bands.Substring(Math.Min((int)Math.Floor((lat + 80) / 8), UTM.Bands.Length - 1), 1);

            double a, f, x, y;
            Transformation.Ellipsoid(GeoDatum.WGS84, out a, out f);
            TransverseMercator.Forward(a, f, UTM.Scale, zone * 6 - 183, lon, lat, out x, out y);
            return new UTM(zone, band, x + UTM.FalseEasting, lat < 0 ? y + UTM.FalseNorthingSouth : y);
        }

        public static explicit operator MGRS(Geographic geo)
        {
            return (MGRS)(UTM)geo;
        }

        /// <summary>
        /// Shifts the position to the Potsdam datum and projects it onto the 3° meridian strip
        /// (Bessel ellipsoid, scale 1) whose central meridian is nearest.
        /// </summary>
        public static explicit operator GaussKrueger(Geographic geo)
        {
            double lon = geo.Longitude, lat = geo.Latitude;
            Transformation.Shift(GeoDatum.WGS84, GeoDatum.Potsdam, ref lon, ref lat);
            int zone = (int)Math.Round(lon / 3);
            if (zone < 0)
            {
                zone += 120;
            }
            double a, f, x, y;
            Transformation.Ellipsoid(GeoDatum.Potsdam, out a, out f);
            TransverseMercator.Forward(a, f, 1.0, zone * 3, lon, lat, out x, out y);
            return new GaussKrueger(zone * 1000000 + 500000 + x, y);
        }

        /// <summary>
        /// The web map tile (spherical Mercator, tiles numbered from the north-west) that holds the
        /// position, at the finest zoom level <see cref="MapService.MaxZoom"/>.
        /// </summary>
        public static explicit operator MapService(Geographic geo)
        {
            double count = Math.Pow(2, MapService.MaxZoom);
            double lat = Math.Max(-MapService.MaxLatitude, Math.Min(MapService.MaxLatitude, geo.Latitude)) * Math.PI / 180;
            double x = (geo.Longitude + 180) / 360 * count;
            double y = (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * count;
            int max = (int)count - 1;
            return new MapService(MapService.MaxZoom, Math.Max(0, Math.Min(max, (int)Math.Floor(x))), Math.Max(0, Math.Min(max, (int)Math.Floor(y))));
        }
    }
}
