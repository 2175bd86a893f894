/*
 * Describes circle overlays: it reports the Circle type, sets a depth bias of -0.00005, and builds
 * a bounding box sized for a unit-radius circle, flat on its middle axis, then moves it into place
 * with the overlay's world matrix.
 */
using MelnoNo.BasicRuntime.Geometry;

namespace MelnoNo.BasicRuntime.Overlays
{
    class CircleOverlayPrototype : OverlayPrototype
    {
        internal const float CircleRadius = 1f;

        internal CircleOverlayPrototype(string strName, Overlay.OverlayRenderType renderType) : base(strName, renderType)
        {
            this.DepthBias = -0.00005f;
        }

        public override OverlayPrototypeType Type { get { return OverlayPrototypeType.Circle; } }

        /// <summary>
        /// The extents of 2 on the first and third axes are the diameter of a circle of radius
        /// CircleRadius, and the middle extent of 0 keeps the box flat.
        /// </summary>
        private static readonly BoundingBox3D Box = new BoundingBox3D(SlimMath.Vector3.Zero, CircleRadius * 2, 0, CircleRadius * 2);
        internal override BoundingBox3D GetBoundingBox(Overlay ov, Microsoft.Xna.Framework.Matrix world)
        {
            BoundingBox3D box2 = new BoundingBox3D(Box);
            // Transform is applied to box2, built from Box, and not to the shared static Box
            // itself.
            box2.Transform(world);
            return box2;
        }
    }
}
