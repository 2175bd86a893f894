namespace MelnoNo.DesktopRuntime.Services.Feature
{
    /// <summary>
    /// The geometry kind of a feature layer, and the kind that a scale or style is asked for.
    /// The SHAPE_TYPE_ names are those the geometry column of a source is mapped to (INVALID: none);
    /// the desktop viewer's forms use the capitalised names.
    /// </summary>
    public enum FEATURE_REPRESENTATION_TYPE
    {
        GEOMETRY,
        POINT,
        LINE,
        POLYGON,
        SHAPE_TYPE_INVALID = -1,
        SHAPE_TYPE_POINT = POINT,
        SHAPE_TYPE_LINE = LINE,
        SHAPE_TYPE_POLYGON = POLYGON,
        Point = POINT,
        Line = LINE,
        Polygon = POLYGON
    }
}
