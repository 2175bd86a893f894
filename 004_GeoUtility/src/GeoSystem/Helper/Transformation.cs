using System;

namespace GeoUtility.GeoSystem.Helper
{
    /// <summary>
    /// Ellipsoids of the <see cref="GeoDatum"/>s and the datum shift between them: a seven parameter
    /// Helmert transformation of geocentric coordinates (position vector convention), with the
    /// published parameters of the Potsdam datum (DHDN, Bessel 1841) to WGS84 for Germany.
    /// </summary>
    internal static class Transformation
    {
        // Potsdam to WGS84: translations in metres, rotations in arc seconds, scale in ppm
        private const double TX = 598.1, TY = 73.7, TZ = 418.2;
        private const double RX = 0.202, RY = 0.045, RZ = -2.455;
        private const double PPM = 6.7;

        /// <summary>Semi-major axis (metres) and flattening of the datum's ellipsoid.</summary>
        public static void Ellipsoid(GeoDatum datum, out double a, out double f)
        {
            if (datum == GeoDatum.Potsdam)
            {
                // Bessel 1841
                a = 6377397.155;
                f = 1 / 299.1528128;
            }
            else
            {
                a = 6378137.0;
                f = 1 / 298.257223563;
            }
        }

        /// <summary>
        /// Converts a position (degrees, on the ellipsoid's surface) from one datum to the other.
        /// </summary>
        public static void Shift(GeoDatum from, GeoDatum to, ref double lon, ref double lat)
        {
            if (from == to)
            {
                return;
            }
            double a, f;
            Ellipsoid(from, out a, out f);
            double x, y, z;
            ToCartesian(a, f, lon, lat, out x, out y, out z);

            double s = 1 + PPM * 1e-6;
            double rx = RX * Math.PI / 648000, ry = RY * Math.PI / 648000, rz = RZ * Math.PI / 648000;
            double h_x, h_y, h_z;
            if (from == GeoDatum.Potsdam)
            {
                h_x = TX + s * (x - rz * y + ry * z);
                h_y = TY + s * (rz * x + y - rx * z);
                h_z = TZ + s * (-ry * x + rx * y + z);
            }
            else
            {
                // the inverse: remove translation and scale, then solve the rotation by iteration
                x = (x - TX) / s;
                y = (y - TY) / s;
                z = (z - TZ) / s;
                h_x = x;
                h_y = y;
                h_z = z;
                for (int i = 0; i < 3; i++)
                {
                    h_x = x + rz * h_y - ry * h_z;
                    h_y = y - rz * h_x + rx * h_z;
                    h_z = z + ry * h_x - rx * h_y;
                }
            }

            Ellipsoid(to, out a, out f);
            ToGeodetic(a, f, h_x, h_y, h_z, out lon, out lat);
        }

        private static void ToCartesian(double a, double f, double lon, double lat, out double x, out double y, out double z)
        {
            double e2 = f * (2 - f);
            double phi = lat * Math.PI / 180, lam = lon * Math.PI / 180;
            double nu = a / Math.Sqrt(1 - e2 * Math.Sin(phi) * Math.Sin(phi));
            x = nu * Math.Cos(phi) * Math.Cos(lam);
            y = nu * Math.Cos(phi) * Math.Sin(lam);
            z = nu * (1 - e2) * Math.Sin(phi);
        }

        private static void ToGeodetic(double a, double f, double x, double y, double z, out double lon, out double lat)
        {
            double e2 = f * (2 - f);
            double p = Math.Sqrt(x * x + y * y);
            double phi = Math.Atan2(z, p * (1 - e2));
            // fixed point iteration of the latitude; the height is dropped
            for (int i = 0; i < 10; i++)
            {
                double nu = a / Math.Sqrt(1 - e2 * Math.Sin(phi) * Math.Sin(phi));
                double h = p / Math.Cos(phi) - nu;
                phi = Math.Atan2(z, p * (1 - e2 * nu / (nu + h)));
            }
            lat = phi * 180 / Math.PI;
            lon = Math.Atan2(y, x) * 180 / Math.PI;
        }
    }
}
