namespace CityViewer.XML.Tools
{
    /// <summary>
    /// How line features are drawn; LINE_IN_AND_OUT is the first and LINE_OUT the last valid style.
    /// The desktop viewer's forms name them by their look (quad: in and out, plane: in, line: out).
    /// </summary>
    public enum LINE_REPRESENTATION_STYLE
    {
        LINE_IN_AND_OUT,
        LINE_IN_OUT,
        LINE_IN_OUT_THICK,
        LINE_IN,
        LINE_OUT_THICK,
        LINE_OUT,
        SimpleQuad = LINE_IN_AND_OUT,
        SegmentedQuad = LINE_IN_OUT,
        SimplePlane = LINE_IN_OUT_THICK,
        SegmentedPlane = LINE_IN,
        SimpleLine = LINE_OUT_THICK,
        SegmentedLine = LINE_OUT
    }
}
