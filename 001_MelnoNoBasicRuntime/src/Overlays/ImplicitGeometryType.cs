namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// The kind of geometry that an overlay shapefile record places; stored as an integer column.
    /// </summary>
    public enum ImplicitGeometryType
    {
        OverlayInstance
    }
}
