namespace Shared.Classes
{
    /// <summary>
    /// How model coordinates follow from geo coordinates (see <see cref="Location.SetTransformation(GeoTransformationType, GeoVector3)"/>).
    /// </summary>
    public enum GeoTransformationType
    {
        /// <summary>Model = geo - origin, axes as <see cref="Location.UpAxis"/> orders them.</summary>
        Offset = 0,
    }
}
