/*
 * Adapts a runtime HighlightingContext to the IHighlightingContext interface by holding it and
 * forwarding calls to it. AddOverlay unwraps the caller's overlay to its runtime object and asks
 * the context for a highlight. It returns that highlight wrapped in IOverlayHighlightImpl, so
 * callers only ever handle the interface types.
 */
using static MelnoNo.BasicRuntime.Services.HighlightingService;
using System;
using System.Drawing;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    public class IHighlightingContextImpl : WrapperBase<HighlightingContext, IHighlightingContext>, IHighlightingContext
    {
        private readonly HighlightingContext _context;
        public static bool operator ==(IHighlightingContextImpl c1, IHighlightingContextImpl c2)
        {
            // Casting to object keeps these null checks from calling this operator again: two
            // nulls are equal, one null never is, and otherwise Equals decides.
            if ((object)c1 == null || (object)c2 == null)
                return ((object)c1 == null) && ((object)c2 == null);
            return ((object)c1).Equals((object)c2);
        }
        public static bool operator !=(IHighlightingContextImpl c1, IHighlightingContextImpl c2) { return !(c1 == c2); }
        public static bool operator ==(IHighlightingContextImpl c1, HighlightingContext c2)
        {
            if ((object)c1 == null || (object)c2 == null)
                return ((object)c1 == null) && ((object)c2 == null);
            return c1.Equals(c2);
        }
        public static bool operator !=(IHighlightingContextImpl c1, HighlightingContext c2) { return !(c1 == c2); }

        public static bool operator ==(IHighlightingContextImpl c1, IHighlightingContext c2)
        {
            if ((object)c1 == null || (object)c2 == null)
                return ((object)c1 == null) && ((object)c2 == null);
            return ((object)c1).Equals((object)c2);
        }
        public static bool operator !=(IHighlightingContextImpl c1, IHighlightingContext c2) { return !(c1 == c2); }

        public IHighlightingContextImpl(HighlightingContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Disposing the wrapper disposes the context that was passed to the constructor.
        /// </summary>
        public void Dispose()
        {
            _context.Dispose();
        }
        protected override HighlightingContext wrapped { get { return _context; } }

        public IOverlayHighlight AddOverlay(IOverlay ov, Color color, float f)
        {
            // Only IOverlayImpl is accepted: any other IOverlay implementation throws
            // InvalidCastException here, and a null overlay fails when _ov is read.
            IOverlayImpl a = (IOverlayImpl)ov;
            return new IOverlayHighlightImpl(_context.AddOverlay(a._ov, color, f), ov);
        }
    }
}
