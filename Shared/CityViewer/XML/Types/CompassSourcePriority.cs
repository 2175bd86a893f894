namespace CityViewer.XML.Types
{
    /// <summary>
    /// Which compass image is shown: the built-in one, a custom one before it, or the model's
    /// before the custom one before the built-in one.
    /// </summary>
    public enum CompassSourcePriority
    {
        Default = 0,
        CustomDefault,
        ModelCustomDefault,
    }
}
