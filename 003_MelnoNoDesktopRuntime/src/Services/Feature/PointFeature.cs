/*
 * Point-type feature whose snap test uses only point snapping and reports any hit through the ref
 * collision point and distance.
 */
using SlimMath;
using Shared.Classes;

namespace MelnoNo.DesktopRuntime.Services.Feature {
    public class PointFeature : Feature {

        internal PointFeature(FeatureLayer layer)
            : base(layer) {
        }

        #region implemented abstract members of Feature

        public override void SnapDistance(float snapPoint, float snapLine, Location locStart, SlimMath.Vector3 dir, ref SlimMath.Vector3 vecCollision, ref float fDistance)
        {
            // The snapLine value is ignored here, and a zero snapPoint disables snapping for this
            // feature entirely.
            if (snapPoint != 0)
                SnapDistancePoint(snapPoint, snapLine, locStart, dir, ref vecCollision, ref fDistance);
        }

#endregion
    }
}
