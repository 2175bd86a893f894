/*
 * Holds overlay objects in tag objects that own them and free them on disposal. One tag releases
 * its overlay prototype; the other disposes its overlay along with up to three optional highlight
 * objects and names itself after the overlay.
 */
using System;
using MelnoNo.BasicRuntime.Overlays;
using static MelnoNo.BasicRuntime.Services.HighlightingService;

namespace MelnoNo.DesktopViewer.UI.Tools.Overlays {
    internal class PrototypeTreeNodeTag : IDisposable
    {
        public PrototypeTreeNodeTag(OverlayPrototype ov) {
            Prototype = ov;
        }

        public OverlayPrototype Prototype { get; private set; }

        public void Dispose() {
            // Nulling after Release makes a second Dispose call do nothing.
            if (Prototype != null) Prototype.Release();
            Prototype = null;
        }
    }

    internal class OverlayTreeNodeTag : IDisposable
    {
        public OverlayTreeNodeTag(Overlay ov)
        { Overlay = ov; }

        public override string ToString()
        { return (Overlay == null) ? base.ToString() : Overlay.Name; }

        public Overlay Overlay { get; private set; }

        public Highlight Highlight { get; set; }
        public CoordinateAxes CoordinateAxes { get; set; }

        public GroundPositionHighlight GroundPositionHighlight { get; set; }

        public void SetVisible(bool bVisible) {
            if (Overlay != null) Overlay.Visible = bVisible;
        }

        /// <summary>
        /// Passing false disposes only the highlight and coordinate axes and keeps the ground
        /// position highlight; nulled fields make repeated calls harmless.
        /// </summary>
        public void DisposeHighlights(bool bDisposeGroundPositionHighlight) {
            if (Highlight != null) {
                Highlight.Dispose();
                Highlight = null;
            }

            if (CoordinateAxes != null) {
                CoordinateAxes.Dispose();
                CoordinateAxes = null;
            }

            if (GroundPositionHighlight != null && bDisposeGroundPositionHighlight) {
                GroundPositionHighlight.Dispose();
                GroundPositionHighlight = null;
            }
        }

        public void Dispose() {
            // Highlights are disposed before the overlay itself.
            DisposeHighlights(true);
            if (Overlay != null) {
                Overlay.Dispose();
                Overlay = null;
            }
        }
    }
}
