/*
 * Describes Complex-type overlays and gives them a depth bias of -0.00001, smaller in magnitude
 * than the circle prototype's.
 */
namespace MelnoNo.BasicRuntime.Overlays
{
    class ComplexOverlayPrototype : OverlayPrototype
    {
        internal ComplexOverlayPrototype(string strName, Overlay.OverlayRenderType renderType) : base(strName, renderType)
        {
            DepthBias = -0.00001f;
        }

        public override OverlayPrototypeType Type { get { return OverlayPrototypeType.Complex; } }
    }
}
