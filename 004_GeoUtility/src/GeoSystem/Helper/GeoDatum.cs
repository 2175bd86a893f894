namespace GeoUtility.GeoSystem.Helper
{
    /// <summary>
    /// Enumeration of GeoDatums
    /// </summary>
    public enum GeoDatum
    {
        /// <summary>
        /// Reference datums that coordinates may be expressed in.
        /// </summary>
        WGS84,
        Potsdam
    }
}
