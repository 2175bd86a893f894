namespace CityViewer.XML.Types
{
    /// <summary>
    /// How a screen element (compass, legend) follows the view's size.
    /// </summary>
    public enum ElementScaleMode
    {
        None = 0,
        Free,
        Width,
        Height,
    }
}
