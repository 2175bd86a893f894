using System;
using System.Globalization;
using GeoUtility.GeoSystem.Base;

namespace GeoUtility.GeoSystem
{
    /// <summary>
    /// A tile of the web map services' tile pyramid: spherical (web) Mercator, 2^Zoom x 2^Zoom
    /// tiles per level, X counted eastwards from 180° W, Y southwards from about 85.05° N.
    /// </summary>
    public class MapService : BaseSystem
    {
        /// <summary>The finest zoom level (tiles of a few metres); positions convert to it.</summary>
        public const int MaxZoom = 23;

        /// <summary>The latitude at which the square Mercator map ends.</summary>
        internal const double MaxLatitude = 85.05112878;

        public MapService(int zoom, int x, int y)
        {
            if (zoom < 0 || zoom > MaxZoom)
            {
                throw new ArgumentOutOfRangeException("zoom");
            }
            if (x < 0 || y < 0 || x >= 1 << zoom || y >= 1 << zoom)
            {
                throw new ArgumentOutOfRangeException(x < 0 || x >= 1 << zoom ? "x" : "y");
            }
            Zoom = zoom;
            X = x;
            Y = y;
        }

        public int Zoom { get; private set; }

        public int X { get; private set; }

        public int Y { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", Zoom, X, Y);
        }

        /// <summary>The centre of the tile.</summary>
        public static explicit operator Geographic(MapService ms)
        {
            double count = Math.Pow(2, ms.Zoom);
            double lon = (ms.X + 0.5) / count * 360 - 180;
            double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * (ms.Y + 0.5) / count))) * 180 / Math.PI;
            return new Geographic(lon, lat);
        }

        public static explicit operator UTM(MapService ms)
        {
            return (UTM)(Geographic)ms;
        }

        public static explicit operator MGRS(MapService ms)
        {
            return (MGRS)(Geographic)ms;
        }

        public static explicit operator GaussKrueger(MapService ms)
        {
            return (GaussKrueger)(Geographic)ms;
        }
    }
}
