namespace CityViewer.XML.Tools
{
    /// <summary>
    /// How polygon features are drawn; POLYGON is the first and WIREFRAME the last valid style.
    /// The desktop viewer's forms use the names Simple and Bordered.
    /// </summary>
    public enum POLYGON_REPRESENTATION_STYLE
    {
        POLYGON,
        WIREFRAME,
        Simple = POLYGON,
        Bordered = WIREFRAME
    }
}
