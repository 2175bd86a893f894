using Shared.Interfaces;

namespace Shared.Classes
{
    /// <summary>
    /// Checks on geo coordinates.
    /// </summary>
    public static class GeometryHelper
    {
        /// <summary>
        /// Whether the point can lie in the coordinate system: WGS84 degrees for 4326, UTM
        /// easting/northing (the easting may carry its zone in front) for UTM SRIDs,
        /// Gauss-Krüger Rechtswert with its zone digit for 31466-31469. Other SRIDs (and an
        /// unknown one, below 0) accept any point.
        /// </summary>
        public static bool CheckCoordinateConsistency(IVertex point, int srid)
        {
            double x = (double)point.X;
            double y = (double)point.Y;
            if (srid == 4326)
                return x >= -180 && x <= 180 && y >= -90 && y <= 90;
            if ((srid >= 25828 && srid <= 25838) || (srid >= 32601 && srid <= 32660) || (srid >= 32701 && srid <= 32760))
            {
                if (x >= 1000000)
                    x %= 1000000;
                return x >= 100000 && x <= 900000 && y >= 0 && y <= 10000000;
            }
            if (srid >= 31466 && srid <= 31469)
            {
                int zone = (int)(x / 1000000);
                double easting = x - zone * 1000000;
                return zone == srid - 31464 && easting >= 100000 && easting <= 900000 && y >= 5000000 && y <= 6200000;
            }
            return true;
        }
    }
}
