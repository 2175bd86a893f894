namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// Which regions of the contours handed to the Triangulator are inside: with Odd a point is
    /// inside when it lies within an odd number of contours, so inner contours are holes.
    /// </summary>
    public enum WindingRule
    {
        Odd,
        WIND_ODD = Odd
    }
}
