/*
 * The overlay type this prototype reports is chosen by the caller instead of being fixed by the
 * class, so one class can describe spheres, circles, points, lines, polygons or other kinds. The
 * name and render type are passed on unchanged to the base constructor.
 */
using System;

using SlimMath;

using MelnoNo.BasicRuntime.Geometry;

namespace MelnoNo.BasicRuntime.Overlays
{
    class FeatureOverlayPrototype : OverlayPrototype
    {
        /// <summary>
        /// Set once in the constructor and returned by Type; protected so subclasses can read it.
        /// </summary>
        protected OverlayPrototypeType _type;
        internal FeatureOverlayPrototype(OverlayPrototypeType type, string strName, Overlay.OverlayRenderType renderType)
            : base(strName, renderType)
        {
            _type = type;

            switch (type)
            {
                case OverlayPrototypeType.Sphere:
                    break;

                case OverlayPrototypeType.Circle:
                    break;

                case OverlayPrototypeType.Point:
                    break;

                case OverlayPrototypeType.Line:
                    break;

                case OverlayPrototypeType.Polygon:
                    break;
            }
        }

        public override OverlayPrototypeType Type { get { return _type; } }
    }
}
