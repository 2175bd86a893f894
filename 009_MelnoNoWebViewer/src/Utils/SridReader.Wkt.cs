using System;

namespace MelnoNo.WebViewer.Utils
{
    /// <summary>
    /// The WKT lookup of SridReader: hands on to the EPSG table that the projection library
    /// (DotSpatial.Projections, see stubs/DotSpatial) holds; an unknown SRID gives null.
    /// </summary>
    internal static partial class SridReader
    {
        public static string GetPROJCSWKT(int iSrid)
        {
            try
            {
                return DotSpatial.Projections.ProjectionInfo.FromEpsgCode(iSrid).CoordinateSystem.WKT;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }
    }
}
