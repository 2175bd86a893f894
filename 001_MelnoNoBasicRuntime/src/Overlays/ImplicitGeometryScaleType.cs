namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// How an implicit (prototype) geometry placed from an overlay shapefile record is scaled; the
    /// value is stored as an integer column of the record.
    /// </summary>
    public enum ImplicitGeometryScaleType
    {
        NoScale,
        Normal = NoScale,
        NoScaleXY_ScaleZ,
        ScaleWidthAndHeight,
        ScaleHeightOnly
    }
}
