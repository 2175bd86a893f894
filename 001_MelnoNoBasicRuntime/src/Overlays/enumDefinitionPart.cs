namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// The parts of a simple feature overlay's prototype, by the part index (value2 of the part's
    /// Index): its base points, its geometry (lines or faces) and its interior faces.
    /// </summary>
    public enum enumDefinitionPart
    {
        Basepoints,
        Geometry,
        Interior
    }
}
