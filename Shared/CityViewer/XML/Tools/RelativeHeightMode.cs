namespace CityViewer.XML.Tools
{
    /// <summary>
    /// How a vector layer's height attribute changes the height: added (Add, ON), subtracted, or
    /// measured from above downwards.
    /// </summary>
    public enum RelativeHeightMode
    {
        Add = 0,
        ON = Add,
        Subtract,
        FromAboveDownwards,
    }
}
