namespace MelnoNo.DesktopRuntime.Overlays.Import
{
    /// <summary>
    /// Which regions of the contours handed to the Triangulator are inside: with WIND_ODD a point
    /// is inside when it lies within an odd number of contours, so inner contours are holes.
    /// </summary>
    internal enum WindingRule
    {
        WIND_ODD
    }
}
