namespace CityViewer.XML.Types
{
    /// <summary>
    /// Filtering of the shadow map edges.
    /// </summary>
    public enum ShadowSmoothingType
    {
        None = 0,
        Standard,
        Op5X5,
    }
}
