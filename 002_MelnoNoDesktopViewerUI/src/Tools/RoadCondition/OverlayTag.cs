/*
 * Pairs a color with an original location for a road condition overlay.
 */
using Shared.Classes;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class OverlayTag
    {
        public System.Drawing.Color Color;
        public Location OriginalPosition;
    }
}
