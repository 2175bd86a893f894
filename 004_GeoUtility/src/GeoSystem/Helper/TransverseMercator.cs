using System;

namespace GeoUtility.GeoSystem.Helper
{
    /// <summary>
    /// Transverse Mercator projection of an ellipsoid (Krüger's series in the third flattening n, to
    /// third order: about a millimetre within a few thousand km of the central meridian). UTM and
    /// Gauss-Krüger are both this projection with their own ellipsoid, scale and false origin.
    /// </summary>
    internal static class TransverseMercator
    {
        /// <summary>
        /// Geographic position (degrees) to easting and northing (metres, before the false origin).
        /// </summary>
        public static void Forward(double a, double f, double k0, double lon0, double lon, double lat, out double x, out double y)
        {
            double n = f / (2 - f);
            double h_a = Rectifying(a, n);
            double e = 2 * Math.Sqrt(n) / (1 + n);
            double[] alpha = { n / 2 - 2 * n * n / 3 + 5 * n * n * n / 16, 13 * n * n / 48 - 3 * n * n * n / 5, 61 * n * n * n / 240 };

            double phi = lat * Math.PI / 180;
            double dlam = (lon - lon0) * Math.PI / 180;
            double sinPhi = Math.Sin(phi);
            double t = Math.Sinh(Atanh(sinPhi) - e * Atanh(e * sinPhi));
            double xi = Math.Atan2(t, Math.Cos(dlam));
            double eta = Atanh(Math.Sin(dlam) / Math.Sqrt(1 + t * t));

            double h_xi = xi, h_eta = eta;
            for (int j = 1; j <= 3; j++)
            {
                h_xi += alpha[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
                h_eta += alpha[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
            }
            x = k0 * h_a * h_eta;
            y = k0 * h_a * h_xi;
        }

        /// <summary>
        /// Easting and northing (metres, false origin removed) to geographic position (degrees).
        /// </summary>
        public static void Inverse(double a, double f, double k0, double lon0, double x, double y, out double lon, out double lat)
        {
            double n = f / (2 - f);
            double h_a = Rectifying(a, n);
            double[] beta = { n / 2 - 2 * n * n / 3 + 37 * n * n * n / 96, n * n / 48 + n * n * n / 15, 17 * n * n * n / 480 };
            double[] delta = { 2 * n - 2 * n * n / 3 - 2 * n * n * n, 7 * n * n / 3 - 8 * n * n * n / 5, 56 * n * n * n / 15 };

            double xi = y / (k0 * h_a);
            double eta = x / (k0 * h_a);
            double h_xi = xi, h_eta = eta;
            for (int j = 1; j <= 3; j++)
            {
                h_xi -= beta[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
                h_eta -= beta[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
            }
            // conformal latitude, then the geodetic latitude from it
            double chi = Math.Asin(Math.Sin(h_xi) / Math.Cosh(h_eta));
            double phi = chi;
            for (int j = 1; j <= 3; j++)
            {
                phi += delta[j - 1] * Math.Sin(2 * j * chi);
            }
            lat = phi * 180 / Math.PI;
            lon = lon0 + Math.Atan2(Math.Sinh(h_eta), Math.Cos(h_xi)) * 180 / Math.PI;
        }

        /// <summary>Radius of the rectifying sphere (meridian arc length per radian).</summary>
        private static double Rectifying(double a, double n)
        {
            return a / (1 + n) * (1 + n * n / 4 + n * n * n * n / 64);
        }

        private static double Atanh(double v)
        {
            return 0.5 * Math.Log((1 + v) / (1 - v));
        }
    }
}
