namespace CityViewer.XML.Tools
{
    /// <summary>
    /// How the height of a vector layer's features is taken: as stored (AsIs, REAL), set on top
    /// of the terrain (OnTop), or from the terrain model (Rgk).
    /// </summary>
    public enum AbsoluteHeightMode
    {
        AsIs = 0,
        REAL = AsIs,
        OnTop,
        Rgk,
    }
}
