namespace GeoUtility.GeoSystem.Base
{
    /// <summary>
    /// Base class of the coordinate systems that <see cref="GeoUtility.Conversion"/> converts between.
    /// Each system declares its conversion operators to the other systems.
    /// </summary>
    public abstract class BaseSystem
    {
    }
}
