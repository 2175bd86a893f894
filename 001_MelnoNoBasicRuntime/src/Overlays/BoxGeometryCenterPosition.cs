/*
 * Enumerates four named options for positioning a box geometry's center.
 */
namespace MelnoNo.BasicRuntime.Overlays
{
    public enum BoxGeometryCenterPosition
    {
        Center,
        LowerFrontLeft,
        LowerCenter,
        NewBox
    }
}
