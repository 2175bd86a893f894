/*
 * Line-type feature whose snap test tries point snapping before line snapping, and reports any hit
 * through the ref collision point and distance.
 */
using SlimMath;
using Shared.Classes;

namespace MelnoNo.DesktopRuntime.Services.Feature {
    public class LineFeature : Feature {

        internal LineFeature(FeatureLayer layer)
            : base(layer) {
        }

        #region implemented abstract members of Feature

        public override void SnapDistance(float snapPoint, float snapLine, Location locStart, SlimMath.Vector3 dir, ref SlimMath.Vector3 vecCollision, ref float fDistance)
        {
            // A zero snapPoint skips the point test. A true result from it returns at once, so
            // line snapping runs only when no point snap was accepted.
            if (snapPoint != 0 && SnapDistancePoint(snapPoint, snapLine, locStart, dir, ref vecCollision, ref fDistance)) return;
            // A zero snapLine turns line snapping off for this feature.
            if (snapLine != 0)
                SnapDistanceLine(snapPoint, snapLine, locStart, dir, ref vecCollision, ref fDistance);
        }

#endregion
    }
}
