namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// The parts of a simple feature overlay's prototype, by the part index (value2 of the part's
    /// Index), in the order the feature builders add them: its geometry (points, lines or a
    /// polygon's fill) first, then a polygon's outline, then its walls.
    /// </summary>
    public enum enumDefinitionPart
    {
        Geometry,
        Interior,
        Basepoints
    }
}
