/*
 * Adapts a runtime OverlayHighlight to the IOverlayHighlight interface, forwarding visibility and
 * disposal to it. It also keeps the interface overlay the highlight was made for. Instances come
 * from IHighlightingContextImpl.AddOverlay, which passes in both the new highlight and the
 * caller's overlay.
 */
using static MelnoNo.BasicRuntime.Services.HighlightingService;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    public class IOverlayHighlightImpl : WrapperBase<OverlayHighlight, IOverlayHighlight>, IOverlayHighlight
    {
        private readonly OverlayHighlight _hi;
        /// <summary>
        /// Holds the caller's wrapper, not the runtime overlay, so Overlay returns the same object
        /// that was passed to AddOverlay.
        /// </summary>
        private readonly IOverlay _ov;
        public static bool operator ==(IOverlayHighlightImpl c1, IOverlayHighlightImpl c2)
        {
            // The object casts keep these checks from re-entering this operator: both null is
            // equal, exactly one null is unequal, and otherwise Equals decides.
            if ((object)c1 == null || (object)c2 == null)
                return ((object)c1 == null) && ((object)c2 == null);
            return ((object)c1).Equals((object)c2);
        }
        public static bool operator !=(IOverlayHighlightImpl c1, IOverlayHighlightImpl c2) { return !(c1 == c2); }
        public static bool operator ==(IOverlayHighlightImpl c1, OverlayHighlight c2)
        {
            if ((object)c1 == null || (object)c2 == null)
                return ((object)c1 == null) && ((object)c2 == null);
            return c1.Equals(c2);
        }
        public static bool operator !=(IOverlayHighlightImpl c1, OverlayHighlight c2) { return !(c1 == c2); }

        public static bool operator ==(IOverlayHighlightImpl c1, IOverlayHighlight c2)
        {
            if ((object)c1 == null || (object)c2 == null)
                return ((object)c1 == null) && ((object)c2 == null);
            return ((object)c1).Equals((object)c2);
        }
        public static bool operator !=(IOverlayHighlightImpl c1, IOverlayHighlight c2) { return !(c1 == c2); }
        public IOverlayHighlightImpl(OverlayHighlight hi, IOverlay ov)
        {
            _hi = hi;
            _ov = ov;
        }
        public void Dispose()
        {
            // Only the runtime highlight is disposed; the overlay held in _ov is not.
            _hi.Dispose();
        }
        public IOverlay Overlay { get { return _ov; } }
        public bool Visible
        {
            get { return _hi.Visible; }
            // Writes straight through to the runtime highlight; no copy of the flag is kept here.
            set { _hi.Visible = value; }
        }
        protected override OverlayHighlight wrapped { get { return _hi; } }
    }
}
