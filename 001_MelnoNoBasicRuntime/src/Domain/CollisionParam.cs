/*
 * Describes what a collision or snapping query should hit: buildings, terrain, a point cloud
 * within a distance, and any subset of the four overlay kinds. Overlay choice is stored as a pair
 * of values: a flag says whether any kind is on, and a private four-slot array lists the kinds
 * only when some but not all are on. A null array with the flag set means all kinds. The per-kind
 * getters and ColideWithOverlayKind all read this pair.
 */
using MelnoNo.BasicRuntime.Overlays;

namespace MelnoNo.BasicRuntime.Domain
{
    public class CollisionParam
    {
        private CollisionParam()
        {
        }

        /// <summary>
        /// Here one flag turns all overlay kinds on or off together. The per-kind array stays null,
        /// so true means every kind and false means none.
        /// </summary>
        public CollisionParam(bool colideWithBuildings, bool colideWithTerrain, bool colideWithAllOverlayKinds, float? colideWithPointCloudDistance = null)
        {
            ColideWithBuildings = colideWithBuildings;
            ColideWithTerrain = colideWithTerrain;
            ColideWithAnyOverlayKind = colideWithAllOverlayKinds;
            ColideWithPointCloudDistance = colideWithPointCloudDistance;
        }

        public CollisionParam(bool colideWithBuildings, bool colideWithTerrain, bool colideWithStockOverlays, bool colideWithStaticOverlays, bool colideWithDynamicOverlays, bool colideWithVectorOverlays = false, float? colideWithPointCloudDistance = null)
        {
            ColideWithBuildings = colideWithBuildings;
            ColideWithTerrain = colideWithTerrain;
            // Example: stock and dynamic only gives a true flag and the array {true, false, true,
            // false}. Four trues keep the array null, and four falses leave the flag false and the
            // array null.
            ColideWithAnyOverlayKind = (colideWithStockOverlays || colideWithStaticOverlays || colideWithDynamicOverlays || colideWithVectorOverlays);
            if (ColideWithAnyOverlayKind)
            {
                if (colideWithStockOverlays && colideWithStaticOverlays && colideWithDynamicOverlays && colideWithVectorOverlays)
                    ColideWithOverlaysKinds = null;
                else
                {
                    ColideWithOverlaysKinds = new bool[4];
                    if (colideWithStockOverlays)
                        ColideWithOverlaysKinds[0] = true;
                    if (colideWithStaticOverlays)
                        ColideWithOverlaysKinds[1] = true;
                    if (colideWithDynamicOverlays)
                        ColideWithOverlaysKinds[2] = true;
                    if (colideWithVectorOverlays)
                        ColideWithOverlaysKinds[3] = true;
                }
            }
            ColideWithPointCloudDistance = colideWithPointCloudDistance;
        }

        /// <summary>
        /// Neither constructor sets the snap values, so they stay zero until assigned.
        /// </summary>
        public float SnapPoint { get;set; }
        public float SnapLine { get; set; }
        public bool ColideWithBuildings { get; private set; }
        public bool ColideWithTerrain { get; private set; }
        public bool ColideWithAnyOverlayKind { get; private set; }
        public bool ColideWithAllOverlayKinds { get { return ColideWithAnyOverlayKind && ColideWithOverlaysKinds == null; } }
        /// <summary>
        /// Null means the point cloud is not tested; ColideWithPointCloud is true exactly when a
        /// distance is present.
        /// </summary>
        public float? ColideWithPointCloudDistance { get; set; }
        public bool ColideWithPointCloud  { get { return ColideWithPointCloudDistance.HasValue; } }

        /// <summary>
        /// When no overlay kind is on, the array is null and these getters return false.
        /// </summary>
        public bool ColideWithStockOverlays { get { return ColideWithAllOverlayKinds || (ColideWithOverlaysKinds != null && ColideWithOverlaysKinds[0]); } }
        public bool ColideWithStaticOverlays { get { return ColideWithAllOverlayKinds || (ColideWithOverlaysKinds != null && ColideWithOverlaysKinds[1]); } }
        public bool ColideWithDynamicOverlays { get { return ColideWithAllOverlayKinds || (ColideWithOverlaysKinds != null && ColideWithOverlaysKinds[2]); } }
        public bool ColideWithVectorOverlays { get { return ColideWithAllOverlayKinds || (ColideWithOverlaysKinds != null && ColideWithOverlaysKinds[3]); } }

        private bool[] ColideWithOverlaysKinds { get; set; }

        /// <summary>
        /// Maps each overlay kind to its slot: stock 0, static 1, dynamic 2, vector 3. Any other
        /// kind returns false unless all kinds are on.
        /// </summary>
        internal bool ColideWithOverlayKind(Overlay.OverlayKind kind)
        {
            // With no overlay kind enabled the array is null, so every kind returns false.
            if (ColideWithAllOverlayKinds) return true;
            if (ColideWithOverlaysKinds == null) return false;
            switch (kind)
            {
                case Overlay.OverlayKind.Stock:
                    return ColideWithOverlaysKinds[0];
                case Overlay.OverlayKind.Static:
                    return ColideWithOverlaysKinds[1];
                case Overlay.OverlayKind.Dynamic:
                    return ColideWithOverlaysKinds[2];
                case Overlay.OverlayKind.Vector:
                    return ColideWithOverlaysKinds[3];
                default:
                    return false;
            }
        }
    }
}
