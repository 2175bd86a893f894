/*
 * Turns an SRID into a ProjNet coordinate system by parsing the WKT from GetPROJCSWKT; returns
 * null for empty WKT or a non-ICoordinateSystem result.
 */
using ProjNet.IO.CoordinateSystems;

namespace MelnoNo.WebViewer.Utils
{
    internal static partial class SridReader
    {
        public static ICoordinateSystem GetProjCoordinateSystemBySrid(int iSrid)
        {
            string strWkt = GetPROJCSWKT(iSrid);
            if (!string.IsNullOrEmpty(strWkt))
                return CoordinateSystemWktReader.Parse(strWkt) as ICoordinateSystem;

            return null;
        }
        
    }
}
