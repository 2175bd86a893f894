namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// How an implicit (prototype) geometry placed from an overlay shapefile record is scaled; the
    /// value is stored as an integer column of the record.
    /// </summary>
    public enum ImplicitGeometryScaleType
    {
        NoScale,
        NoScaleXY_ScaleZ,
        ScaleWidthAndHeight,
        // Overlay.GetShapeData writes sizes (scale times the prototype's box), which the loader
        // turns back into the scale by dividing by the box.
        Normal = ScaleWidthAndHeight,
        ScaleHeightOnly = ScaleWidthAndHeight + 1
    }
}
