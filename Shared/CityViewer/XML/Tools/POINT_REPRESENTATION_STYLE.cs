namespace CityViewer.XML.Tools
{
    /// <summary>
    /// How point features are drawn; SPHERE is the first and SYMBOL the last valid style.
    /// The desktop viewer's forms use the capitalised names.
    /// </summary>
    public enum POINT_REPRESENTATION_STYLE
    {
        SPHERE,
        CIRCLE,
        SYMBOL,
        Sphere = SPHERE,
        Circle = CIRCLE,
        Symbol = SYMBOL
    }
}
