/*
 * Answers ray and sphere queries against streamed model geometry, and tracks triangles and
 * buildings that are hidden from rendering and collision. A ray query starts at the segment,
 * terrain tile or overlay grid under the ray origin. It then steps cell by cell through a
 * horizontal index grid whose indices skip zero, testing each cell's geometry until a hit is found
 * and further cells start beyond the nearest hit. Collision merges the segment, tile, overlay and
 * point-cloud results into one answer. Hiding reads the affected index-buffer entries, keeps them
 * in HiddenTriangles or HiddenBuildings and overwrites them with zeros, and the restore methods
 * write the kept values back. Hidden buildings stay subscribed to the loader's load events, so
 * geometry streamed in later is hidden again; SetOverlayManager must run before any overlay query,
 * while the point-cloud and panorama managers are optional.
 */
using System;
using System.Collections.Generic;
using MelnoNo.BasicRuntime.Domain;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.PointCloud;
using MelnoNo.BasicRuntime.Panorama;

using SlimMath;

using CD = Shared.CCF3;
using SC = Shared.Classes;

namespace MelnoNo.BasicRuntime.Collision
{
    /// <summary>
    /// Holds no geometry itself: segments, tiles and their index buffers come from the
    /// BlockManager, loaded buildings and their load events come from the ModelLoader, and all hide
    /// state lives in the two dictionaries declared below.
    /// </summary>
    internal class CollisionManager
    {
        /// <summary>
        /// Sorts the (URL, intersection) keys when more than one candidate remains in
        /// CollisionSegments, CollisionTiles and CollisionOverlays.
        /// </summary>
        private IntersectionComparer _intersectionComparer;
        /// <summary>
        /// Stays null until SetOverlayManager is called; CollisionOverlays and the grid stepping
        /// methods use it without a null check.
        /// </summary>
        private IOverlayGridManager _overlayGridManager;
        /// <summary>
        /// Source of segments, tiles, index validity checks and the cell sizes SegmentDimension,
        /// TileDimension and GridDimension that the ray walks step by.
        /// </summary>
        private BlockManager _blockManager;
        /// <summary>
        /// Provides the model's enabled variants, the LoadedBuildings table and the per-building
        /// BuildingLoaded and CollisionLoaded events.
        /// </summary>
        private ModelLoader _modelLoader;
        /// <summary>
        /// Optional; Collision skips the point-cloud test when this is null.
        /// </summary>
        private PointCloudManager _pointCloudManager;
        /// <summary>
        /// Optional; when present, its IsHit is handed to the point-cloud query as an extra hit
        /// test.
        /// </summary>
        private PanoramaManager _panoramaManager;

        /// <summary>
        /// Returns the distance from a point to the box measured in the horizontal plane only,
        /// choosing that plane from the global up axis, so height never contributes.
        /// </summary>
        private static float DistanceToBox(Vector3 vecPos, BoundingBox3D box)
        {
            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded)
            {
                return DistanceToBox_YIsUp(vecPos, box);
            }
            else
            {
                return DistanceToBox_ZIsUp(vecPos, box);
            }
        }

        /// <summary>
        /// Y-up case, where the horizontal plane is XZ. The result is 0 inside the box's XZ
        /// rectangle. Beside the box on one axis only, it is the straight gap to that edge. Outside
        /// on both axes, it is the Euclidean XZ distance to a corner. Example: box X 0..10, Z 0..10
        /// and point (13, y, 4): X lies beyond the right side and Z inside, so the result is 13 -
        /// 10 = 3.
        /// </summary>
        private static float DistanceToBox_YIsUp(Vector3 vecPos, BoundingBox3D box)
        {
            // Stays -1 only if the point is outside the rectangle yet none of the side tests below
            // applies.
            float fDist = -1f;
            // Contains receives the full 3D point, but the rectangle is built from the XZ plane
            // only.
            if (box.GetRectangle(CoordinateSystemPlane.XZ).Contains(vecPos))
            { fDist = 0f; }
            else
            {
                // ray startet links
                if (vecPos.X < box.LeftLowerFront.ModelX)
                {
                    // Point lies left of the box; its Z position decides between a back corner, a
                    // front corner and the straight left edge.
                    if (vecPos.Z > box.RightUpperBack.ModelZ)
                    {
                        Vector3 vecDiff = vecPos - box.LeftUpperBack.Model;
                        // Zeroes the up component so the corner distance stays horizontal; for
                        // example, a difference of (-3, 7, 4) gives length 5 and ignores the 7.
                        vecDiff.Y = 0f;
                        fDist = vecDiff.Length;
                    }
                    else
                        if (vecPos.Z < box.LeftLowerFront.ModelZ)
                    {
                        Vector3 vecDiff = vecPos - box.LeftLowerFront.Model;
                        vecDiff.Y = 0f;
                        fDist = vecDiff.Length;
                    }
                    else
                    {
                        // Z is within the box span, so only the X gap counts.
                        fDist = box.LeftLowerFront.ModelX - vecPos.X;
                    }
                }
                else
                    // ray startet rechts
                    if (vecPos.X > box.RightUpperBack.ModelX)
                {
                    // Point lies right of the box; the same three cases as on the left apply,
                    // using the right-hand corners.
                    if (vecPos.Z > box.RightUpperBack.ModelZ)
                    {
                        Vector3 vecDiff = vecPos - box.RightUpperBack.Model;
                        vecDiff.Y = 0f;
                        fDist = vecDiff.Length;
                    }
                    else
                        if (vecPos.Z < box.LeftLowerFront.ModelZ)
                    {
                        Vector3 vecDiff = vecPos - box.LocationLowerFrontRight.Model;
                        vecDiff.Y = 0f;
                        fDist = vecDiff.Length;
                    }
                    else
                    {
                        fDist = vecPos.X - box.RightUpperBack.ModelX;
                    }
                }
                else
                    // ray startet hinten
                    if (vecPos.Z > box.RightUpperBack.ModelZ)
                {
                    // Point lies within the X span, so only the Z gap behind or in front of the
                    // box counts.
                    fDist = vecPos.Z - box.RightUpperBack.ModelZ;
                }
                else // ray startet vorne
                    if (vecPos.Z < box.LeftLowerFront.ModelZ)
                {
                    fDist = box.LeftLowerFront.ModelZ - vecPos.Z;
                }
            }
            return fDist;
        }

        /// <summary>
        /// Z-up counterpart of DistanceToBox_YIsUp: the same case analysis in the XY plane, with Y
        /// taking the role Z has there and Z zeroed in corner differences.
        /// </summary>
        private static float DistanceToBox_ZIsUp(Vector3 vecPos, BoundingBox3D box)
        {
            float fDist = -1f;
            if (box.GetRectangle(CoordinateSystemPlane.XY).Contains(vecPos))
            { fDist = 0f; }
            else
            {
                // ray startet links
                if (vecPos.X < box.LeftLowerFront.ModelX)
                {
                    if (vecPos.Y > box.RightUpperBack.ModelY)
                    {
                        Vector3 vecDiff = vecPos - box.LeftUpperBack.Model;
                        vecDiff.Z = 0f;
                        fDist = vecDiff.Length;
                    }
                    else
                        if (vecPos.Y < box.LeftLowerFront.ModelY)
                    {
                        Vector3 vecDiff = vecPos - box.LeftLowerFront.Model;
                        vecDiff.Z = 0f;
                        fDist = vecDiff.Length;
                    }
                    else
                    {
                        fDist = box.LeftLowerFront.ModelX - vecPos.X;
                    }
                }
                else
                    // ray startet rechts
                    if (vecPos.X > box.RightUpperBack.ModelX)
                {
                    if (vecPos.Y > box.RightUpperBack.ModelY)
                    {
                        Vector3 vecDiff = vecPos - box.RightUpperBack.Model;
                        vecDiff.Z = 0f;
                        fDist = vecDiff.Length;
                    }
                    else
                        if (vecPos.Y < box.LeftLowerFront.ModelY)
                    {
                        Vector3 vecDiff = vecPos - box.LocationLowerFrontRight.Model;
                        vecDiff.Z = 0f;
                        fDist = vecDiff.Length;
                    }
                    else
                    {
                        fDist = vecPos.X - box.RightUpperBack.ModelX;
                    }
                }
                else
                    // ray startet hinten
                    if (vecPos.Y > box.RightUpperBack.ModelY)
                {
                    fDist = vecPos.Y - box.RightUpperBack.ModelY;
                }
                else // ray startet vorne
                    if (vecPos.Y < box.LeftLowerFront.ModelY)
                {
                    fDist = box.LeftLowerFront.ModelY - vecPos.Y;
                }
            }
            return fDist;
        }

        /// <summary>
        /// Maps each triangle hidden through HideObject to the three index values it had before
        /// being zeroed, so that RestoreObject can write them back.
        /// </summary>
        private IDictionary<SegmentTriangleId, int[]> HiddenTriangles { get; set; }
        /// <summary>
        /// Maps each hidden building key to a list of (offset from the main part start, original
        /// indices) ranges. The value is null when the building was registered as hidden before any
        /// segment could be processed.
        /// </summary>
        private IDictionary<BuildingStringOnVariant, System.Collections.Generic.List<SC.Pair<int, int[]>>> HiddenBuildings { get; set; }

        /// <summary>
        /// Only the block manager and the model loader are needed here; the overlay, point-cloud
        /// and panorama managers arrive later through the setters.
        /// </summary>
        internal CollisionManager(BlockManager blockManager, ModelLoader modelLoader)
        {
            this._blockManager = blockManager;
            this._modelLoader = modelLoader;
            this._intersectionComparer = new IntersectionComparer();

            HiddenTriangles = new Dictionary<SegmentTriangleId, int[]>();
            HiddenBuildings = new Dictionary<BuildingStringOnVariant, System.Collections.Generic.List<SC.Pair<int, int[]>>>();
        }

        /// <summary>
        /// Must run before any overlay query, because the overlay code paths dereference this
        /// reference unchecked.
        /// </summary>
        internal void SetOverlayManager(IOverlayGridManager overlayManager)
        {
            this._overlayGridManager = overlayManager;
        }

        /// <summary>
        /// Either argument may be null; Collision checks both before use.
        /// </summary>
        internal void SetPointCloudPanoramaManager(PointCloudManager pointCloudManager, PanoramaManager panoramaManager)
        {
            this._pointCloudManager = pointCloudManager;
            this._panoramaManager = panoramaManager;
        }

        /// <summary>
        /// Clears every per-building list, then both dictionaries, and drops all collaborator
        /// references. After this the instance cannot answer queries, because those members are
        /// null.
        /// </summary>
        internal void Dispose()
        {
            if (HiddenTriangles != null)
            {
                HiddenTriangles.Clear();
                HiddenTriangles = null;
            }

            if (HiddenBuildings != null)
            {
                // Each stored list is cleared before the dictionary itself. Null entries, stored
                // for buildings hidden before their segment loaded, are skipped.
                foreach (System.Collections.Generic.List<SC.Pair<int, int[]>> lis in HiddenBuildings.Values)
                {
                    if (lis != null)
                    {
                        lis.Clear();
                    }
                }
                HiddenBuildings.Clear();
                HiddenBuildings = null;
            }

            _intersectionComparer = null;
            _blockManager = null;
            _modelLoader = null;
            _overlayGridManager = null;
            _pointCloudManager = null;
            _panoramaManager = null;
        }

        /// <summary>
        /// Ray overload; forwards the ray's origin and direction.
        /// </summary>
        private bool GetFollowingSegment(int iVariant, CD.ModelUrl url, Ray ray, CD.GlobalSegmentIdx globalSegmentIdx, out Segment followingSegment)
        {
            return GetFollowingSegment(iVariant, url, ray.Position, ray.Direction, globalSegmentIdx, out followingSegment);
        }

        /// <summary>
        /// Picks the stepping routine for the global up axis: with Y up the horizontal grid spans X
        /// and Z, otherwise X and Y. Returns false once the walk leaves the valid index range; on
        /// true, followingSegment is the first non-null segment after the given cell.
        /// </summary>
        private bool GetFollowingSegment(int iVariant, CD.ModelUrl url, SlimMath.Vector3 vecStart, SlimMath.Vector3 vecDir, CD.GlobalSegmentIdx globalSegmentIdx, out Segment followingSegment)
        {
            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded)
            {
                return GetFollowingSegment_Y(iVariant, url, vecStart, vecDir, globalSegmentIdx, out followingSegment);
            }
            else
            {
                // use Z axis as up axis
                return GetFollowingSegment_Z(iVariant, url, vecStart, vecDir, globalSegmentIdx, out followingSegment);
            }
        }

        /// <summary>
        /// Ray overload of the tile walk.
        /// </summary>
        private bool GetFollowingTile(int iVariant, CD.ModelUrl url, Ray ray, CD.GlobalTileIdx globalTileIdx, out TINTile followingTile)
        {
            return GetFollowingTile(iVariant, url, ray.Position, ray.Direction, globalTileIdx, out followingTile);
        }

        /// <summary>
        /// Same up-axis dispatch as GetFollowingSegment, applied to terrain tiles.
        /// </summary>
        private bool GetFollowingTile(int iVariant, CD.ModelUrl url, SlimMath.Vector3 vecStart, SlimMath.Vector3 vecDir, CD.GlobalTileIdx globalTileIdx, out TINTile followingTile)
        {
            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded)
            {
                return GetFollowingTile_Y(iVariant, url, vecStart, vecDir, globalTileIdx, out followingTile);
            }
            else
            {
                return GetFollowingTile_Z(iVariant, url, vecStart, vecDir, globalTileIdx, out followingTile);
            }
        }

        /// <summary>
        /// Ray overload of the overlay grid walk. There is no URL or variant argument, because the
        /// variant travels inside the grid index.
        /// </summary>
        private bool GetFollowingGrid(Ray ray, CD.GlobalGridIdx globalTileIdx, out OverlayGrid followingGrid)
        {
            return GetFollowingGrid(ray.Position, ray.Direction, globalTileIdx, out followingGrid);
        }

        /// <summary>
        /// Up-axis dispatch for overlay grids.
        /// </summary>
        private bool GetFollowingGrid(SlimMath.Vector3 vecStart, SlimMath.Vector3 vecDir, CD.GlobalGridIdx globalGridIdx, out OverlayGrid followingGrid)
        {
            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded)
            {
                return GetFollowingGrid_Y(vecStart, vecDir, globalGridIdx, out followingGrid);
            }
            else
            {
                return GetFollowingGrid_Z(vecStart, vecDir, globalGridIdx, out followingGrid);
            }
        }

        /// <summary>
        /// Steps from the given cell to the neighbouring cell the ray enters next in the XZ index
        /// grid, repeating while the new cell holds no loaded segment. Each iteration moves at most
        /// one cell per axis. Axis-parallel rays step straight and exact 45-degree rays step
        /// diagonally. Any other ray steps in Z if it passes through the cell one step along Z, and
        /// in X otherwise. Returns false as soon as the new index is not valid for the URL.
        /// </summary>
        private bool GetFollowingSegment_Y(int iVariant, CD.ModelUrl url, SlimMath.Vector3 vecStart, SlimMath.Vector3 vecDir, CD.GlobalSegmentIdx globalSegmentIdxIn, out Segment followingSegment)
        {
            // x and y are the two horizontal cell indices; in this variant y follows the world Z
            // axis.
            int x = globalSegmentIdxIn.X;
            int y = globalSegmentIdxIn.Y;

            followingSegment = null;
            CD.GlobalSegmentIdx tmpGlobalSegmentIdx = globalSegmentIdxIn;
            // A null here means the cell is inside the index range but has no segment, so the walk
            // continues past it.
            while (followingSegment == null)
            {
                // a and b are the steps chosen for x and y in this iteration. Both stay 0 for a
                // ray with no horizontal component, which leaves the index unchanged; callers
                // therefore handle such vertical rays separately.
                int a = 0;
                int b = 0;

                SlimMath.Vector3 vecMin;
                SlimMath.Vector3 vecMax;
                // Bounds of the current cell; the up axis runs from float.MinValue to
                // float.MaxValue, so height never excludes the ray.
                GetSegmentRegion(tmpGlobalSegmentIdx, out vecMin, out vecMax);

                // Direction straight along Z: step only in y.
                if (vecDir.X == 0f)
                {
                    if (vecDir.Z > 0f)
                    {
                        b = +1;
                    }
                    else if (vecDir.Z < 0f)
                    {
                        b = -1;
                    }
                }
                else if (vecDir.Z == 0f)
                {
                    if (vecDir.X > 0f)
                    {
                        a = +1;
                    }
                    else if (vecDir.X < 0f)
                    {
                        a = -1;
                    }
                }
                else if (vecDir.Z == vecDir.X)
                {
                    if (vecDir.Z > 0f)
                    {
                        a = +1;
                        b = +1;
                    }
                    else if (vecDir.Z < 0f)
                    {
                        a = -1;
                        b = -1;
                    }
                }
                else if (vecDir.Z == -vecDir.X)
                {
                    if (vecDir.Z < 0f)
                    {
                        a = +1;
                        b = -1;
                    }
                    else if (vecDir.Z > 0f)
                    {
                        a = -1;
                        b = +1;
                    }
                }
                else if (vecDir.Z > 0f)
                {
                    Vector3 min1 = new Vector3(vecMin.X, float.MinValue, vecMin.Z + _blockManager.SegmentDimension);
                    Vector3 max1 = new Vector3(vecMax.X, float.MaxValue, vecMax.Z + _blockManager.SegmentDimension);
                    Ray r1 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb1 = new SlimMath.BoundingBox(min1, max1);
                    if (r1.Intersects(ref bb1))
                    { b = 1; }
                    else
                        if (vecDir.X > 0f)
                    { a = 1; }
                    else
                            if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                            if (vecDir.Z < 0f)
                {
                    Vector3 min2 = new Vector3(vecMin.X, float.MinValue, vecMin.Z - _blockManager.SegmentDimension);
                    Vector3 max2 = new Vector3(vecMax.X, float.MaxValue, vecMax.Z - _blockManager.SegmentDimension);
                    Ray r2 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb2 = new SlimMath.BoundingBox(min2, max2);
                    if (r2.Intersects(ref bb2))
                    { b = -1; }
                    else
                                if (vecDir.X > 0f)
                    { a = +1; }
                    else
                                    if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                {
                    throw new Exception("Fatal error while finding following Segment");
                }

                // Applies the step. The index space has no 0, so a step that lands on 0 is carried
                // one cell further below.
                x += a;
                y += b;

                // Stepping left from cell 1 gives 0, which is bumped to -1; stepping right from -1
                // gives 0, which is bumped to 1. A 0 reached without a step on this axis means the
                // incoming index was already 0, which is rejected by throwing.
                if (x == 0)
                {
                    if (a == 1)
                    { x++; }
                    else
                        if (a == -1)
                    { x--; }
                    else
                    { throw new Exception("Fatal error while finding following Segment"); }

                }
                if (y == 0)
                {
                    if (b == 1)
                    { y++; }
                    else
                        if (b == -1)
                    { y--; }
                    else
                    { throw new Exception("Fatal error while finding following Segment"); }

                }
                // Validity is checked before lookup; an index outside the model's range for this
                // URL ends the walk with false and a null segment.
                tmpGlobalSegmentIdx = new CD.GlobalSegmentIdx(x, y);
                if (!_blockManager.IsSegmentIndexValid(tmpGlobalSegmentIdx, url))
                {
                    return false;
                }

                // Converts the global index into the block-local index that GetSegment expects.
                CD.BlockSegmentIdx bidx = _blockManager.GetBlockSegmentIdx(tmpGlobalSegmentIdx);
                followingSegment = _blockManager.GetSegment(iVariant, bidx, url);
            }
            return true;
        }

        /// <summary>
        /// Z-up variant of GetFollowingSegment_Y. The horizontal grid is X and Y, so y tracks world
        /// Y and the shifted test boxes are unbounded along Z. The stepping, zero-skipping and
        /// termination are otherwise the same.
        /// </summary>
        private bool GetFollowingSegment_Z(int iVariant, CD.ModelUrl url, SlimMath.Vector3 vecStart, SlimMath.Vector3 vecDir, CD.GlobalSegmentIdx globalSegmentIdxIn, out Segment followingSegment)
        {
            int x = globalSegmentIdxIn.X;
            int y = globalSegmentIdxIn.Y;

            followingSegment = null;
            CD.GlobalSegmentIdx tmpGlobalSegmentIdx = globalSegmentIdxIn;
            while (followingSegment == null)
            {
                int a = 0;
                int b = 0;

                SlimMath.Vector3 vecMin;
                SlimMath.Vector3 vecMax;
                GetSegmentRegion(tmpGlobalSegmentIdx, out vecMin, out vecMax);

                if (vecDir.X == 0f)
                {
                    if (vecDir.Y > 0f)
                    {
                        b = +1;
                    }
                    else if (vecDir.Y < 0f)
                    {
                        b = -1;
                    }
                }
                else if (vecDir.Y == 0f)
                {
                    if (vecDir.X > 0f)
                    {
                        a = +1;
                    }
                    else if (vecDir.X < 0f)
                    {
                        a = -1;
                    }
                }
                else if (vecDir.Y == vecDir.X)
                {
                    if (vecDir.Y > 0f)
                    {
                        a = +1;
                        b = +1;
                    }
                    else if (vecDir.Y < 0f)
                    {
                        a = -1;
                        b = -1;
                    }
                }
                else if (vecDir.Y == -vecDir.X)
                {
                    if (vecDir.Y < 0f)
                    {
                        a = +1;
                        b = -1;
                    }
                    else if (vecDir.Y > 0f)
                    {
                        a = -1;
                        b = +1;
                    }
                }
                else if (vecDir.Y > 0f)
                {
                    Vector3 min1 = new Vector3(vecMin.X, vecMin.Y + _blockManager.SegmentDimension, float.MinValue);
                    Vector3 max1 = new Vector3(vecMax.X, vecMax.Y + _blockManager.SegmentDimension, float.MaxValue);
                    Ray r1 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb1 = new SlimMath.BoundingBox(min1, max1);
                    if (r1.Intersects(ref bb1))
                    { b = 1; }
                    else
                        if (vecDir.X > 0f)
                    { a = 1; }
                    else
                            if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                            if (vecDir.Y < 0f)
                {
                    Vector3 min2 = new Vector3(vecMin.X, vecMin.Y - _blockManager.SegmentDimension, float.MinValue);
                    Vector3 max2 = new Vector3(vecMax.X, vecMax.Y - _blockManager.SegmentDimension, float.MaxValue);
                    Ray r2 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb2 = new SlimMath.BoundingBox(min2, max2);
                    if (r2.Intersects(ref bb2))
                    { b = -1; }
                    else
                                if (vecDir.X > 0f)
                    { a = +1; }
                    else
                                    if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                {
                    throw new Exception("Fatal error while finding following Segment");
                }

                // Same zero-skipping as in the Y-up version: a step onto 0 is carried on to 1 or
                // -1.
                x += a;
                y += b;

                if (x == 0)
                {
                    if (a == 1)
                    { x++; }
                    else
                        if (a == -1)
                    { x--; }
                    else
                    { throw new Exception("Fatal error while finding following Segment"); }

                }
                if (y == 0)
                {
                    if (b == 1)
                    { y++; }
                    else
                        if (b == -1)
                    { y--; }
                    else
                    { throw new Exception("Fatal error while finding following Segment"); }

                }
                tmpGlobalSegmentIdx = new CD.GlobalSegmentIdx(x, y);
                if (!_blockManager.IsSegmentIndexValid(tmpGlobalSegmentIdx, url))
                {
                    return false;
                }

                CD.BlockSegmentIdx bidx = _blockManager.GetBlockSegmentIdx(tmpGlobalSegmentIdx);
                followingSegment = _blockManager.GetSegment(iVariant, bidx, url);
            }
            return true;
        }

        /// <summary>
        /// Same walk as GetFollowingSegment_Y, applied to terrain tiles. It uses TileDimension as
        /// the cell size, the tile validity check and GetTINTile for lookup; cells without a loaded
        /// tile are skipped the same way.
        /// </summary>
        private bool GetFollowingTile_Y(int iVariant, CD.ModelUrl url, SlimMath.Vector3 vecStart, SlimMath.Vector3 vecDir, CD.GlobalTileIdx globalTileIdxIn, out TINTile followingTile)
        {
            int x = globalTileIdxIn.X;
            int y = globalTileIdxIn.Y;

            followingTile = null;
            CD.GlobalTileIdx tmpGlobalTileIdx = globalTileIdxIn;
            while (followingTile == null)
            {
                int a = 0;
                int b = 0;

                SlimMath.Vector3 vecMin;
                SlimMath.Vector3 vecMax;
                GetTileRegion(tmpGlobalTileIdx, out vecMin, out vecMax);

                if (vecDir.X == 0f)
                {
                    if (vecDir.Z > 0f)
                    {
                        b = +1;
                    }
                    else if (vecDir.Z < 0f)
                    {
                        b = -1;
                    }
                }
                else if (vecDir.Z == 0f)
                {
                    if (vecDir.X > 0f)
                    {
                        a = +1;
                    }
                    else if (vecDir.X < 0f)
                    {
                        a = -1;
                    }
                }
                else if (vecDir.Z == vecDir.X)
                {
                    if (vecDir.Z > 0f)
                    {
                        a = +1;
                        b = +1;
                    }
                    else if (vecDir.Z < 0f)
                    {
                        a = -1;
                        b = -1;
                    }
                }
                else if (vecDir.Z == -vecDir.X)
                {
                    if (vecDir.Z < 0f)
                    {
                        a = +1;
                        b = -1;
                    }
                    else if (vecDir.Z > 0f)
                    {
                        a = -1;
                        b = +1;
                    }
                }
                else if (vecDir.Z > 0f)
                {
                    Vector3 min1 = new Vector3(vecMin.X, float.MinValue, vecMin.Z + _blockManager.TileDimension);
                    Vector3 max1 = new Vector3(vecMax.X, float.MaxValue, vecMax.Z + _blockManager.TileDimension);
                    Ray r1 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb1 = new SlimMath.BoundingBox(min1, max1);
                    if (r1.Intersects(ref bb1))
                    { b = 1; }
                    else
                        if (vecDir.X > 0f)
                    { a = 1; }
                    else
                            if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                            if (vecDir.Z < 0f)
                {
                    Vector3 min2 = new Vector3(vecMin.X, float.MinValue, vecMin.Z - _blockManager.TileDimension);
                    Vector3 max2 = new Vector3(vecMax.X, float.MaxValue, vecMax.Z - _blockManager.TileDimension);
                    Ray r2 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb2 = new SlimMath.BoundingBox(min2, max2);
                    if (r2.Intersects(ref bb2))
                    { b = -1; }
                    else
                                if (vecDir.X > 0f)
                    { a = +1; }
                    else
                                    if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                {
                    throw new Exception("Fatal error while finding following Tile");
                }

                x += a;
                y += b;

                if (x == 0)
                {
                    if (a == 1)
                    { x++; }
                    else
                        if (a == -1)
                    { x--; }
                    else
                    { throw new Exception("Fatal error while finding following Tile"); }

                }
                if (y == 0)
                {
                    if (b == 1)
                    { y++; }
                    else
                        if (b == -1)
                    { y--; }
                    else
                    { throw new Exception("Fatal error while finding following Tile"); }

                }
                // The stepped index carries no variant; the variant is supplied to GetTINTile
                // instead.
                tmpGlobalTileIdx = new CD.GlobalTileIdx(x, y);
                if (!_blockManager.IsTileIndexValid(tmpGlobalTileIdx, url))
                {
                    return false;
                }
                CD.BlockTileIdx bidx = this._blockManager.GetBlockTileIdx(tmpGlobalTileIdx);
                followingTile = this._blockManager.GetTINTile(iVariant, bidx, url);
            }
            return true;
        }

        /// <summary>
        /// Z-up tile walk: X and Y form the grid, and Z is unbounded in the test boxes.
        /// </summary>
        private bool GetFollowingTile_Z(int iVariant, CD.ModelUrl url, SlimMath.Vector3 vecStart, SlimMath.Vector3 vecDir, CD.GlobalTileIdx globalTileIdxIn, out TINTile followingTile)
        {
            int x = globalTileIdxIn.X;
            int y = globalTileIdxIn.Y;

            followingTile = null;
            CD.GlobalTileIdx tmpGlobalTileIdx = globalTileIdxIn;
            while (followingTile == null)
            {
                int a = 0;
                int b = 0;

                SlimMath.Vector3 vecMin;
                SlimMath.Vector3 vecMax;
                GetTileRegion(tmpGlobalTileIdx, out vecMin, out vecMax);

                if (vecDir.X == 0f)
                {
                    if (vecDir.Y > 0f)
                    {
                        b = +1;
                    }
                    else if (vecDir.Y < 0f)
                    {
                        b = -1;
                    }
                }
                else if (vecDir.Y == 0f)
                {
                    if (vecDir.X > 0f)
                    {
                        a = +1;
                    }
                    else if (vecDir.X < 0f)
                    {
                        a = -1;
                    }
                }
                else if (vecDir.Y == vecDir.X)
                {
                    if (vecDir.Y > 0f)
                    {
                        a = +1;
                        b = +1;
                    }
                    else if (vecDir.Y < 0f)
                    {
                        a = -1;
                        b = -1;
                    }
                }
                else if (vecDir.Y == -vecDir.X)
                {
                    if (vecDir.Y < 0f)
                    {
                        a = +1;
                        b = -1;
                    }
                    else if (vecDir.Y > 0f)
                    {
                        a = -1;
                        b = +1;
                    }
                }
                else if (vecDir.Y > 0f)
                {
                    Vector3 min1 = new Vector3(vecMin.X, vecMin.Y + _blockManager.TileDimension, float.MinValue);
                    Vector3 max1 = new Vector3(vecMax.X, vecMax.Y + _blockManager.TileDimension, float.MaxValue);
                    Ray r1 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb1 = new SlimMath.BoundingBox(min1, max1);
                    if (r1.Intersects(ref bb1))
                    { b = 1; }
                    else
                        if (vecDir.X > 0f)
                    { a = 1; }
                    else
                            if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                            if (vecDir.Y < 0f)
                {
                    Vector3 min2 = new Vector3(vecMin.X, vecMin.Y - _blockManager.TileDimension, float.MinValue);
                    Vector3 max2 = new Vector3(vecMax.X, vecMax.Y - _blockManager.TileDimension, float.MaxValue);
                    Ray r2 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb2 = new SlimMath.BoundingBox(min2, max2);
                    if (r2.Intersects(ref bb2))
                    { b = -1; }
                    else
                                if (vecDir.X > 0f)
                    { a = +1; }
                    else
                                    if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                {
                    throw new Exception("Fatal error while finding following Tile");
                }

                x += a;
                y += b;

                if (x == 0)
                {
                    if (a == 1)
                    { x++; }
                    else
                        if (a == -1)
                    { x--; }
                    else
                    { throw new Exception("Fatal error while finding following Tile"); }

                }
                if (y == 0)
                {
                    if (b == 1)
                    { y++; }
                    else
                        if (b == -1)
                    { y--; }
                    else
                    { throw new Exception("Fatal error while finding following Tile"); }

                }
                tmpGlobalTileIdx = new CD.GlobalTileIdx(x, y);
                if (!_blockManager.IsTileIndexValid(tmpGlobalTileIdx, url))
                {
                    return false;
                }

                CD.BlockTileIdx bidx = this._blockManager.GetBlockTileIdx(tmpGlobalTileIdx);
                followingTile = this._blockManager.GetTINTile(iVariant, bidx, url);
            }
            return true;
        }

        /// <summary>
        /// Overlay grid walk in XZ, using GridDimension from the block manager for cell sizes and
        /// the overlay grid manager for the grid objects. Unlike segments and tiles, validity here
        /// does not depend on a URL.
        /// </summary>
        private bool GetFollowingGrid_Y(SlimMath.Vector3 vecStart, SlimMath.Vector3 vecDir, CD.GlobalGridIdx globalGridIdxIn, out OverlayGrid followingGrid)
        {
            int x = globalGridIdxIn.X;
            int y = globalGridIdxIn.Y;

            followingGrid = null;
            CD.GlobalGridIdx tmpGlobalGridIdx = globalGridIdxIn;
            while (followingGrid == null)
            {
                int a = 0;
                int b = 0;

                SlimMath.Vector3 vecMin;
                SlimMath.Vector3 vecMax;
                GetGridRegion(tmpGlobalGridIdx, out vecMin, out vecMax);

                if (vecDir.X == 0f)
                {
                    if (vecDir.Z > 0f)
                    {
                        b = +1;
                    }
                    else if (vecDir.Z < 0f)
                    {
                        b = -1;
                    }
                }
                else if (vecDir.Z == 0f)
                {
                    if (vecDir.X > 0f)
                    {
                        a = +1;
                    }
                    else if (vecDir.X < 0f)
                    {
                        a = -1;
                    }
                }
                else if (vecDir.Z == vecDir.X)
                {
                    if (vecDir.Z > 0f)
                    {
                        a = +1;
                        b = +1;
                    }
                    else if (vecDir.Z < 0f)
                    {
                        a = -1;
                        b = -1;
                    }
                }
                else if (vecDir.Z == -vecDir.X)
                {
                    if (vecDir.Z < 0f)
                    {
                        a = +1;
                        b = -1;
                    }
                    else if (vecDir.Z > 0f)
                    {
                        a = -1;
                        b = +1;
                    }
                }
                else if (vecDir.Z > 0f)
                {
                    Vector3 min1 = new Vector3(vecMin.X, float.MinValue, vecMin.Z + _blockManager.GridDimension);
                    Vector3 max1 = new Vector3(vecMax.X, float.MaxValue, vecMax.Z + _blockManager.GridDimension);
                    Ray r1 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb1 = new SlimMath.BoundingBox(min1, max1);
                    if (r1.Intersects(ref bb1))
                    { b = 1; }
                    else
                        if (vecDir.X > 0f)
                    { a = 1; }
                    else
                            if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                            if (vecDir.Z < 0f)
                {
                    Vector3 min2 = new Vector3(vecMin.X, float.MinValue, vecMin.Z - _blockManager.GridDimension);
                    Vector3 max2 = new Vector3(vecMax.X, float.MaxValue, vecMax.Z - _blockManager.GridDimension);
                    Ray r2 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb2 = new SlimMath.BoundingBox(min2, max2);
                    if (r2.Intersects(ref bb2))
                    { b = -1; }
                    else
                                if (vecDir.X > 0f)
                    { a = +1; }
                    else
                                    if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                {
                    throw new Exception("Fatal error while finding following Grid");
                }

                x += a;
                y += b;

                if (x == 0)
                {
                    if (a == 1)
                    { x++; }
                    else
                        if (a == -1)
                    { x--; }
                    else
                    { throw new Exception("Fatal error while finding following Grid"); }

                }
                if (y == 0)
                {
                    if (b == 1)
                    { y++; }
                    else
                        if (b == -1)
                    { y--; }
                    else
                    { throw new Exception("Fatal error while finding following Grid"); }

                }
                // The incoming index's variant is copied into every stepped index, so the walk
                // stays within one variant's overlay grids.
                tmpGlobalGridIdx = new CD.GlobalGridIdx(x, y, globalGridIdxIn.Variant);
                if (!_blockManager.IsGridIndexValid(tmpGlobalGridIdx))
                {
                    return false;
                }

                // Grids are fetched with false as the second argument; a null result continues the
                // walk.
                followingGrid = this._overlayGridManager.GetGrid(tmpGlobalGridIdx, false);
            }
            return true;
        }

        /// <summary>
        /// Z-up overlay grid walk: the same as GetFollowingGrid_Y, with Y as the second horizontal
        /// axis.
        /// </summary>
        private bool GetFollowingGrid_Z(SlimMath.Vector3 vecStart, SlimMath.Vector3 vecDir, CD.GlobalGridIdx globalGridIdxIn, out OverlayGrid followingGrid)
        {
            int x = globalGridIdxIn.X;
            int y = globalGridIdxIn.Y;

            followingGrid = null;
            CD.GlobalGridIdx tmpGlobalGridIdx = globalGridIdxIn;
            while (followingGrid == null)
            {
                int a = 0;
                int b = 0;

                SlimMath.Vector3 vecMin;
                SlimMath.Vector3 vecMax;
                GetGridRegion(tmpGlobalGridIdx, out vecMin, out vecMax);

                if (vecDir.X == 0f)
                {
                    if (vecDir.Y > 0f)
                    {
                        b = +1;
                    }
                    else if (vecDir.Y < 0f)
                    {
                        b = -1;
                    }
                }
                else if (vecDir.Y == 0f)
                {
                    if (vecDir.X > 0f)
                    {
                        a = +1;
                    }
                    else if (vecDir.X < 0f)
                    {
                        a = -1;
                    }
                }
                else if (vecDir.Y == vecDir.X)
                {
                    if (vecDir.Y > 0f)
                    {
                        a = +1;
                        b = +1;
                    }
                    else if (vecDir.Y < 0f)
                    {
                        a = -1;
                        b = -1;
                    }
                }
                else if (vecDir.Y == -vecDir.X)
                {
                    if (vecDir.Y < 0f)
                    {
                        a = +1;
                        b = -1;
                    }
                    else if (vecDir.Y > 0f)
                    {
                        a = -1;
                        b = +1;
                    }
                }
                else if (vecDir.Y > 0f)
                {
                    Vector3 min1 = new Vector3(vecMin.X, vecMin.Y + _blockManager.GridDimension, float.MinValue);
                    Vector3 max1 = new Vector3(vecMax.X, vecMax.Y + _blockManager.GridDimension, float.MaxValue);
                    Ray r1 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb1 = new SlimMath.BoundingBox(min1, max1);
                    if (r1.Intersects(ref bb1))
                    { b = 1; }
                    else
                        if (vecDir.X > 0f)
                    { a = 1; }
                    else
                            if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                            if (vecDir.Y < 0f)
                {
                    Vector3 min2 = new Vector3(vecMin.X, vecMin.Y - _blockManager.GridDimension, float.MinValue);
                    Vector3 max2 = new Vector3(vecMax.X, vecMax.Y - _blockManager.GridDimension, float.MaxValue);
                    Ray r2 = new Ray(vecStart, vecDir);
                    SlimMath.BoundingBox bb2 = new SlimMath.BoundingBox(min2, max2);
                    if (r2.Intersects(ref bb2))
                    { b = -1; }
                    else
                                if (vecDir.X > 0f)
                    { a = +1; }
                    else
                                    if (vecDir.X < 0f)
                    { a = -1; }
                }
                else
                {
                    throw new Exception("Fatal error while finding following Grid");
                }

                x += a;
                y += b;

                if (x == 0)
                {
                    if (a == 1)
                    { x++; }
                    else
                        if (a == -1)
                    { x--; }
                    else
                    { throw new Exception("Fatal error while finding following Grid"); }

                }
                if (y == 0)
                {
                    if (b == 1)
                    { y++; }
                    else
                        if (b == -1)
                    { y--; }
                    else
                    { throw new Exception("Fatal error while finding following Grid"); }

                }
                tmpGlobalGridIdx = new CD.GlobalGridIdx(x, y, globalGridIdxIn.Variant);
                if (!_blockManager.IsGridIndexValid(tmpGlobalGridIdx))
                {
                    return false;
                }

                followingGrid = this._overlayGridManager.GetGrid(tmpGlobalGridIdx, false);
            }
            return true;
        }

        /// <summary>
        /// id!=null: dreiecke dieser id
        /// id==null: id wird aus dem Dreieck des Parents ermittelt
        /// </summary>
        private List<SC.Pair<int>> GetStartIndices(BuildingId bId, Segment segment)
        {
            // Collects the index ranges belonging to one building id. BindingsIBidx2Id is walked
            // in order, and each pair whose id matches opens a range. That range ends at the next
            // pair's start, or at the end of the main part for the last pair. Each result is
            // (offset from the main part start, index count); a segment without bindings yields an
            // empty list.
            List<SC.Pair<int>> startIndices = new List<SC.Pair<int>>();
            // Resolves a missing id from the parent triangle and writes it back into bId, so the
            // caller's BuildingId carries the id afterwards.
            if (bId.Id == null)
            {
                bId.Id = GetSemanticGroupId(bId.ParentId, segment).value1;
            }

            string id = bId.Id;
            int iParentFaceStart = segment.GeometryPartsMain[0].StartIndex;
            // End of the main part in index units, at three indices per face.
            int iMaxIndex = segment.GeometryPartsMain[0].StartIndex + segment.FaceCount * 3;
            if (segment.BindingsIBidx2Id != null)
            {
                bool isbefore = false;
                SC.Pair<int, string> oldPair = null;
                foreach (SC.Pair<int, string> pair in segment.BindingsIBidx2Id)
                {
                    // The previous pair matched, so its range ends where this pair begins.
                    // Example: StartIndex 300, bindings (300,A), (330,B), (360,A) and FaceCount
                    // 30. For A this gives (0,30) here, and (60,30) after the loop, because the
                    // end is 300 + 90 = 390.
                    if (isbefore)
                    {
                        int len = pair.value1 - oldPair.value1;
                        SC.Pair<int> sc = new SC.Pair<int>(oldPair.value1 - iParentFaceStart, len);
                        startIndices.Add(sc);
                        isbefore = false;
                    }

                    // A match is only noted here; the range length is known once the next pair or
                    // the end is reached.
                    if (pair.value2 == id)
                    {
                        isbefore = true;
                    }

                    oldPair = pair;
                }

                // The last pair matched, so its range runs to the end of the main part.
                if (isbefore)
                {
                    int len = iMaxIndex - oldPair.value1;
                    startIndices.Add(new SC.Pair<int>(oldPair.value1 - iParentFaceStart, len));
                }
            }
            return startIndices;
        }

        /// <summary>
        /// Finds the id whose binding covers the triangle, which is the last binding starting at or
        /// before the triangle's absolute index. Loads the segment from the id when none is passed.
        /// Returns null when there is no segment or no bindings, and throws when the triangle lies
        /// before the first binding. Example: bindings starting at 0 and 90 and absolute index 95
        /// give the id bound at 90.
        /// </summary>
        private BuildingStringOnVariant GetSemanticGroupId(SegmentTriangleId id, Segment segment)
        {
            if (segment == null)
            {
                segment = this._blockManager.GetSegment(id.Variant, id.ParentSegmentIndex, id.Url);
            }
            if (segment != null && segment.BindingsIBidx2Id != null)
            {
                // The segment is locked for the scan, the same object lock that the hide and
                // restore paths take.
                lock (segment)
                {
                    string idValue = null;
                    // Converts the segment-relative triangle index into the absolute index the
                    // bindings use.
                    int idx = id.Index + segment.GeometryPartsMain[0].StartIndex;
                    foreach (var idInfo in segment.BindingsIBidx2Id)
                    {
                        int triangleIndex = idInfo.value1;
                        // Bindings are read in ascending start order, and the first start past idx
                        // ends the scan.
                        if (triangleIndex > idx)
                        {
                            break;
                        }
                        else
                        {
                            idValue = idInfo.value2;
                        }
                    }
                    if (idValue == null)
                    {
                        throw new Exception("ID not found on index " + idx.ToString());
                    }
                    return new BuildingStringOnVariant(idValue, segment.Variant, segment.Url);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Tests the main URL's geometry of one variant against a sphere. The candidates are the
        /// segment under the center plus those overlapping segments whose horizontal box distance
        /// is within the radius. Each candidate runs its own sphere test, and the smallest distance
        /// with its hit direction is kept. Returns true if any candidate hits.
        /// </summary>
        internal bool IsGeometryInSphere(int iVariant, SlimMath.Vector3 vecCenter, float fRadius, out float fDist, out SlimMath.Vector3? vecMinHitDir)
        {
            CD.ModelUrl url = CD.ModelUrl.MainURL;
            CD.GlobalSegmentIdx idxLocation = _blockManager.GetGlobalSegmentIdx(vecCenter);
            // No valid segment lies under the center. A sphere smaller than one segment is treated
            // as touching nothing, with distance NaN; a larger sphere is not supported and throws.
            if (!_blockManager.IsSegmentIndexValid(idxLocation, url))
            {
                if (fRadius < _blockManager.SegmentDimension)
                {
                    fDist = float.NaN;
                    vecMinHitDir = default(Vector3?);
                    return false;
                }
                else
                {
                    throw new NotImplementedException("BlockManager.IsGeometryInSphere: maxDist muss kleiner Segmentsize sein");
                }
            }

            // A dictionary used as a set of segments to test, each mapped to itself.
            Dictionary<Segment, Segment> checkedSegments = new Dictionary<Segment, Segment>();
            Segment segment = _blockManager.GetSegment(iVariant, idxLocation, url);
            if (segment != null)
            {
                checkedSegments.Add(segment, segment);
            }

            // New segments go into a separate list because checkedSegments is being enumerated and
            // cannot change inside the loop. Only the center segment's overlaps are added, not
            // overlaps of those.
            List<Segment> overlappedSegments = null;
            foreach (Segment seg in checkedSegments.Keys)
            {
                IEnumerable<CD.BlockSegmentIdx> list = seg.OverlappingSegments;
                foreach (CD.BlockSegmentIdx item in list)
                {
                    Segment segment2 = _blockManager.GetSegment(seg.Variant, item, url);
                    // Excludes unloaded and empty segments, segments already present, and segments
                    // whose footprint is farther away than the radius.
                    if (segment2 != null && segment2.FaceCount > 0 && !checkedSegments.ContainsKey(segment2) && DistanceToBox(vecCenter, segment2.GeometryBox) <= fRadius)
                    {
                        if (overlappedSegments == null)
                        {
                            overlappedSegments = new List<Segment>();
                        }
                        overlappedSegments.Add(segment2);
                    }
                }
            }
            if (overlappedSegments != null)
            {
                foreach (Segment item in overlappedSegments)
                {
                    checkedSegments.Add(item, item);
                }
            }

            // nachsehen ob min/max ein "echtes" intersect einer Geometrie ist
            bool res = false;
            // Starts at MaxValue so the first hit always replaces it. If nothing hits, fDist is
            // returned as MaxValue and vecMinHitDir as null.
            fDist = float.MaxValue;
            vecMinHitDir = default(Vector3?);
            foreach (Segment seg in checkedSegments.Keys)
            {
                if (seg.FaceCount == 0) { continue; }
                float dist;
                Vector3? minHitDir;
                bool b11 = seg.IsGeometryInSphere(vecCenter, fRadius, out dist, out minHitDir);
                if (b11 && (dist < fDist))
                {
                    fDist = dist;
                    vecMinHitDir = minHitDir;
                }
                // The result is true when any segment hits, regardless of which one is nearest.
                res = res || b11;
            }
            return res;
        }

        /// <summary>
        /// Casts one ray against every requested kind of content and returns the id of the entry
        /// that comes first after sorting, with its distance in fDist. Returns null, with fDist at
        /// MaxValue, when nothing is hit or when the direction has zero or NaN length.
        /// </summary>
        internal IObjectId Collision(Ray ray, CollisionParam param, out float fDist)
        {
            // Entry i says whether variant i takes part; each sub-query iterates over this array.
            bool[] enables = _modelLoader.Model.EnabledVariants;
            fDist = float.MaxValue;

            float fRayDirNormalizedLength = ray.Direction.Length;
            if (fRayDirNormalizedLength == 0 || float.IsNaN(fRayDirNormalizedLength))
            {
                return null;
            }

            // The check above guarantees a finite, nonzero length before this normalization.
            ray.Direction.Normalize();

            // Normal collision
            List<SC.TaggedObject<float, IObjectId>> resIo = new List<SC.TaggedObject<float, IObjectId>>(3);
            IObjectId objIdSegments = null;
            float fDistSegments = float.MaxValue;
            // Segments are queried for buildings, and also for terrain on non-CCF3 models. When
            // terrain was not requested, the TIN_part check below removes terrain-tagged segment
            // hits.
            if (param.ColideWithBuildings || (!this._modelLoader.Model.IsCcf3 && param.ColideWithTerrain))
            {
                objIdSegments = CollisionSegments(enables, ray, out fDistSegments);
            }

            IObjectId objIdTiles = null;
            float fDistTiles = float.MaxValue;
            if (param.ColideWithTerrain)
            {
                objIdTiles = CollisionTiles(enables, ray, out fDistTiles);
            }
            else if(objIdSegments != null && !this._modelLoader.Model.IsCcf3)
            {
                // Terrain was not requested on a non-CCF3 model. A segment hit whose semantic id
                // starts with "TIN_part" is discarded outright, not replaced by a farther hit.
                BuildingStringOnVariant id2 = this._modelLoader.Model.GetSemanticGroupId(objIdSegments);
                if (id2.value1 != null && id2.value1.StartsWith("TIN_part"))
                {
                    objIdSegments = null;
                }
            }

            IObjectId objIdOverlay = null;
            float fDistOverlay = float.MaxValue;
            if (param.ColideWithAnyOverlayKind)
            {
                objIdOverlay = CollisionOverlays(enables, ray, param, out fDistOverlay);
            }

            IObjectId objIdPointCloud = null;
            float fDistPointCloud = Single.MaxValue;
            // A non-null value enables the point-cloud test and is passed through as its search
            // distance.
            if (param.ColideWithPointCloudDistance != null)
            {
                List<SC.Pair<float, SlimMath.Vector3>> listCollisionPoints;
                SC.FuncOut<bool, object> isPointOfPointCloudHitByRayTest = null;
                if (_panoramaManager != null)
                {
                    // Passed as a delegate, so the point-cloud query can ask the panorama manager
                    // whether a point counts as hit.
                    isPointOfPointCloudHitByRayTest = _panoramaManager.IsHit;
                }
                if (_pointCloudManager != null)
                {
                    if (_pointCloudManager.CollisionPointsWithinDistance(ray, param.ColideWithPointCloudDistance.Value, out listCollisionPoints, true, isPointOfPointCloudHitByRayTest))
                    {
                        if (listCollisionPoints.Count > 0)
                        {
                            // The list's first element is taken as the hit, with its distance
                            // measured from the ray origin to that point.
                            fDistPointCloud = (listCollisionPoints[0].value2 - ray.Position).Length;
                            objIdPointCloud = new PointOnPoindCloudId(listCollisionPoints[0].value2);
                        }
                    }
                }
            }

            if (objIdSegments != null) { resIo.Add(new SC.TaggedObject<float, IObjectId>(fDistSegments, objIdSegments)); }
            if (objIdTiles != null) { resIo.Add(new SC.TaggedObject<float, IObjectId>(fDistTiles, objIdTiles)); }
            if (objIdOverlay != null) { resIo.Add(new SC.TaggedObject<float, IObjectId>(fDistOverlay, objIdOverlay)); }
            if (objIdPointCloud != null) { resIo.Add(new SC.TaggedObject<float, IObjectId>(fDistPointCloud, objIdPointCloud)); }

            // Each non-null sub-result becomes a (distance, id) entry. The list is sorted with its
            // first entry as the comparer, and the entry first after sorting supplies both fDist
            // and the returned id.
            if (resIo.Count > 0)
            {
                resIo.Sort(resIo[0]);
                fDist = resIo[0].Obj;
                return resIo[0].Tag;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds each neighbour that the ray hits, and whose horizontal box distance is below fDist,
        /// to a list kept in ascending distance order by insertion. Neighbours the ray misses are
        /// recorded in alreadyTested so later passes skip them; neighbours it hits are marked by
        /// the caller after their triangles are tested. Example: with existing distances 5 and 12,
        /// a new distance of 8 is inserted at index 1.
        /// </summary>
        private static void FillSortedSegmentCandidates(BlockManager blockManager, int iVariant, CD.ModelUrl url,
             IEnumerable<CD.BlockSegmentIdx> list,
             List<KeyValuePair<Segment, float>> sortedSegmentCandidates,
             Dictionary<Segment, Segment> alreadyTested,
             Ray ray, float fDist)
        {
            foreach (CD.BlockSegmentIdx item in list)
            {
                Segment neighbour = blockManager.GetSegment(iVariant, item, url);

                // Segment braucht man nur zu testen wenn sie nicht leer ist und noch nicht getestet wurde
                if (neighbour == null || alreadyTested.ContainsKey(neighbour)) { continue; }

                // Box test first, so the distance is only computed for segments the ray can reach.
                if (neighbour.GeometryBox.RayIntersects(ray))
                {
                    float fDistBB = DistanceToBox(ray.Position, neighbour.GeometryBox);
                    // Pruning: a box whose footprint starts beyond the nearest hit so far is left
                    // out.
                    if (fDistBB < fDist)
                    {
                        KeyValuePair<Segment, float> kvp = new KeyValuePair<Segment, float>(neighbour, fDistBB);
                        // Contains compares both the segment and the distance, so the same segment
                        // at the same distance is inserted only once.
                        if (!sortedSegmentCandidates.Contains(kvp))
                        {
                            int idx = 0;
                            while (idx < sortedSegmentCandidates.Count && sortedSegmentCandidates[idx].Value < fDistBB)
                            { idx++; }
                            sortedSegmentCandidates.Insert(idx, kvp);
                        }
                    }
                }
                else
                {
                    alreadyTested.Add(neighbour, neighbour);
                }
            }
        }

        /// <summary>
        /// Overlay counterpart of FillSortedSegmentCandidates; it also skips grids that report
        /// IsEmpty.
        /// </summary>
        private static void FillSortedGridCandidates(IEnumerable<OverlayGrid> list,
            List<KeyValuePair<OverlayGrid, float>> sortedGridCandidates,
            Dictionary<OverlayGrid, OverlayGrid> alreadyTested,
            Ray ray, float fDist)
        {
            foreach (OverlayGrid neighbour in list)
            {
                // Grid braucht man nur zu testen wenn es nicht leer ist und noch nicht getestet wurde
                if (neighbour == null || neighbour.IsEmpty || alreadyTested.ContainsKey(neighbour)) { continue; }

                if (neighbour.GeometryBox.RayIntersects(ray))
                {
                    float fDistBB = DistanceToBox(ray.Position, neighbour.GeometryBox);
                    if (fDistBB < fDist)
                    {
                        KeyValuePair<OverlayGrid, float> kvp = new KeyValuePair<OverlayGrid, float>(neighbour, fDistBB);
                        if (!sortedGridCandidates.Contains(kvp))
                        {
                            int idx = 0;
                            while (idx < sortedGridCandidates.Count && sortedGridCandidates[idx].Value < fDistBB)
                            { idx++; }
                            sortedGridCandidates.Insert(idx, kvp);
                        }
                    }
                }
                else
                {
                    alreadyTested.Add(neighbour, neighbour);
                }
            }
        }

        /// <summary>
        /// Finds the segment-triangle hit along the ray over all enabled variants and all streaming
        /// URLs. For each pair it picks a start segment at the ray origin, stepping forward if that
        /// cell is invalid or unloaded. It then walks segment by segment, testing the current
        /// segment and its overlapping and overlapped neighbours in distance order. Candidates from
        /// every walk are keyed by (URL, intersection), and the winner is chosen with
        /// _intersectionComparer. fDist is updated as hits are found and also prunes neighbour
        /// candidates in later walks.
        /// </summary>
        private IObjectId CollisionSegments(bool[] enablesVariants, Ray ray, out float fDist)
        {
            fDist = float.MaxValue;
            Dictionary<SC.Pair<CD.ModelUrl, IntersectInformation>, IObjectId> resIntersectionCandidates = new Dictionary<SC.Pair<CD.ModelUrl, IntersectInformation>, IObjectId>();
            // The start cell is computed once from the ray origin and reused for every variant and
            // URL.
            CD.GlobalSegmentIdx globalSegmentCenter = _blockManager.GetGlobalSegmentIdx(ray.Position);
            for (int iVariant = 0; iVariant < enablesVariants.Length; iVariant++)
            {
                if (enablesVariants[iVariant])
                {
                    foreach (CD.ModelUrl url in _blockManager.ModelLoader.Model.StreamingManager.URLs)
                    {
                        IObjectId oid = null;
                        Segment segmentCenter;
                        Segment lastHitSegment = null;
                        // The origin is outside the valid index range for this URL, so the walk
                        // starts at the first loaded segment the ray enters, or this URL is
                        // skipped.
                        if (!_blockManager.IsSegmentIndexValid(globalSegmentCenter, url))
                        {
                            // Segment existiert nicht
                            if (this.GetFollowingSegment(iVariant, url, ray, globalSegmentCenter, out segmentCenter))
                            {
                                // Test ok
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            segmentCenter = _blockManager.GetSegment(iVariant, globalSegmentCenter, url);
                            // The cell is valid but nothing is loaded there. A ray with no
                            // horizontal component could never leave this cell, so it is skipped;
                            // any other ray starts at the next loaded segment.
                            if (segmentCenter == null)
                            {
                                if (ray.Direction.X == 0)
                                {
                                    if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Z == 0)
                                    {
                                        continue;
                                    }
                                    if (Shared.Classes.Location.UpAxis != Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Y == 0)
                                    {
                                        continue;
                                    }
                                }
                                if (this.GetFollowingSegment(iVariant, url, ray, globalSegmentCenter, out segmentCenter))
                                {
                                    // Test ok
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            // Vertical ray with a loaded start segment: only that segment can be
                            // hit, so it is tested alone and the walk is skipped.
                            if (ray.Direction.X == 0)
                            {
                                if ((Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Z == 0)
                                    || (Shared.Classes.Location.UpAxis != Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Y == 0))
                                {
                                    // nur im ersten Fall zulässig (nicht für die Folgefälle von GetFollowingSegment)
                                    IntersectInformation ii;

                                    if (!segmentCenter.GeometryCollision(ray, out ii, out oid))
                                    {
                                        continue;
                                    }

                                    resIntersectionCandidates.Add(new SC.Pair<CD.ModelUrl, IntersectInformation>(url, ii), oid);
                                    fDist = ii.Distance;
                                    continue;
                                }
                            }
                        }

                        // Per-walk state: the segments already tested, the hits found in this
                        // walk, and two flags that decide when the walk may stop.
                        Dictionary<Segment, Segment> checkedSegments = new Dictionary<Segment, Segment>();
                        Dictionary<IntersectInformation, IObjectId> intersectionCandidates = new Dictionary<IntersectInformation, IObjectId>();
                        bool fMinTriangleFound = false;
                        bool continueToWalkThrough = false;
                        // Keeps walking while nothing has been hit, or after a neighbour hit until
                        // the last hit segment's box lies beyond the hit distance. A hit in the
                        // center segment alone sets no flag, so the loop ends after that pass.
                        while (intersectionCandidates.Count == 0 || (fMinTriangleFound && continueToWalkThrough))
                        {
                            // A segment reached by stepping may already have been tested as a
                            // neighbour, and is not tested twice.
                            if (!checkedSegments.ContainsKey(segmentCenter))
                            {
                                // center segment did not yet contain the triangle -> check it
                                checkedSegments.Add(segmentCenter, segmentCenter);
                                IntersectInformation ii;
                                // Cheap rejection by emptiness and by the geometry box before the
                                // triangle test.
                                if (!segmentCenter.IsEmpty && segmentCenter.GeometryBox.RayIntersects(ray))
                                {
                                    if (segmentCenter.GeometryCollision(ray, out ii, out oid))
                                    {
                                        intersectionCandidates.Add(ii, oid);
                                        fDist = Math.Min(fDist, ii.Distance);
                                        lastHitSegment = segmentCenter;
                                    }
                                }
                            }

                            // Rebuilt for each center, because fDist may have shrunk and the
                            // neighbour sets change with the center.
                            List<KeyValuePair<Segment, float>> sortedSegmentCandidates = new List<KeyValuePair<Segment, float>>();
                            FillSortedSegmentCandidates(_blockManager, segmentCenter.Variant, segmentCenter.Url, segmentCenter.OverlappingSegments, sortedSegmentCandidates, checkedSegments, ray, fDist);
                            FillSortedSegmentCandidates(_blockManager, segmentCenter.Variant, segmentCenter.Url, segmentCenter.OverlappedSegments, sortedSegmentCandidates, checkedSegments, ray, fDist);

                            // Tests candidates nearest first and stops at the first hit.
                            // Candidates after that hit stay untested and can be offered again
                            // from a later center.
                            int idx = 0;
                            while (idx < sortedSegmentCandidates.Count)
                            {
                                Segment nextSegment = sortedSegmentCandidates[idx].Key;
                                IntersectInformation ii = new IntersectInformation();
                                ii.Distance = float.MaxValue;
                                // A candidate already tested in this walk is skipped; both a hit
                                // and a miss mark it as tested.
                                if (!checkedSegments.ContainsKey(nextSegment))
                                {
                                    if (nextSegment.GeometryCollision(ray, out ii, out oid))
                                    {
                                        intersectionCandidates.Add(ii, oid);
                                        fDist = Math.Min(fDist, ii.Distance);
                                        fMinTriangleFound = true;
                                        continueToWalkThrough = true;
                                        checkedSegments.Add(nextSegment, nextSegment);
                                        lastHitSegment = nextSegment;
                                        break;
                                    }
                                    checkedSegments.Add(nextSegment, nextSegment);
                                }
                                idx++;
                            }

                            // Copies this walk's hits into the overall result, keyed by the hit's
                            // own URL; the indexer overwrites an equal key instead of throwing.
                            foreach (var kvp in intersectionCandidates)
                            {
                                resIntersectionCandidates[new SC.Pair<CD.ModelUrl, IntersectInformation>(kvp.Value.Url, kvp.Key)] = kvp.Value;
                            }

                            // Advances to the next loaded segment along the ray. Leaving the valid
                            // range ends the walk even while the loop condition still holds.
                            if (!this.GetFollowingSegment(iVariant, url, ray, segmentCenter.IdxGlobal, out segmentCenter))
                            {
                                break;
                            }
                            // After a neighbour hit, the walk ends once the last hit segment's box
                            // starts beyond the nearest hit distance.
                            if (fMinTriangleFound && (DistanceToBox(ray.Position, lastHitSegment.GeometryBox) > fDist))
                            {
                                continueToWalkThrough = false;
                            }
                        }
                    }
                }
            }
            // A single candidate is returned without sorting; with several, the comparer decides
            // which key comes first.
            if (resIntersectionCandidates.Keys.Count > 0)
            {
                if (resIntersectionCandidates.Keys.Count == 1)
                {
                    Dictionary<SC.Pair<CD.ModelUrl, IntersectInformation>, IObjectId>.ValueCollection.Enumerator vce = resIntersectionCandidates.Values.GetEnumerator();
                    vce.MoveNext();
                    return vce.Current;
                }
                List<SC.Pair<CD.ModelUrl, IntersectInformation>> lstFinalNearestNeighbours = new List<SC.Pair<CD.ModelUrl, IntersectInformation>>(resIntersectionCandidates.Keys);
                lstFinalNearestNeighbours.Sort(_intersectionComparer);
                return resIntersectionCandidates[lstFinalNearestNeighbours[0]];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Terrain counterpart of CollisionSegments, with a simpler walk. For each enabled variant
        /// and URL it steps through the tile grid from the tile under the ray origin, and stops at
        /// the first tile whose triangles the ray hits; there is no neighbour search. The best
        /// candidate over all variants and URLs is chosen with _intersectionComparer, and fDist is
        /// its distance.
        /// </summary>
        private IObjectId CollisionTiles(bool[] enablesVariants, Ray ray, out float fDist)
        {
            fDist = float.MaxValue;
            Dictionary<SC.Pair<CD.ModelUrl, IntersectInformation>, IObjectId> intersectionCandidates = new Dictionary<SC.Pair<CD.ModelUrl, IntersectInformation>, IObjectId>();
            CD.GlobalTileIdx globalTileCenter = _blockManager.GetGlobalTileIdx(ray.Position);

            for (int iVariant = 0; iVariant < enablesVariants.Length; iVariant++)
            {
                if (enablesVariants[iVariant])
                {
                    foreach (CD.ModelUrl url in _blockManager.ModelLoader.Model.StreamingManager.URLs)
                    {
                        IObjectId oid = null;
                        TINTile tileCenter;
                        // Same start handling as for segments: step forward from an invalid cell,
                        // or skip the URL.
                        if (!_blockManager.IsTileIndexValid(globalTileCenter, url))
                        {
                            // Tile existiert nicht
                            if (this.GetFollowingTile(iVariant, url, ray, globalTileCenter, out tileCenter))
                            {
                                // Test ok
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            tileCenter = _blockManager.GetTINTile(iVariant, globalTileCenter, url);
                            // Unloaded start tile: vertical rays are skipped, and other rays start
                            // at the next loaded tile.
                            if (tileCenter == null)
                            {
                                if (ray.Direction.X == 0)
                                {
                                    if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Z == 0)
                                    {
                                        continue;
                                    }
                                    if (Shared.Classes.Location.UpAxis != Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Y == 0)
                                    {
                                        continue;
                                    }
                                }
                                if (this.GetFollowingTile(iVariant, url, ray, globalTileCenter, out tileCenter))
                                {
                                    // Test ok
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            // Vertical ray: only the start tile can be hit, so it is tested alone.
                            if (ray.Direction.X == 0)
                            {
                                if ((Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Z == 0)
                                    || (Shared.Classes.Location.UpAxis != Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Y == 0))
                                {
                                    // nur im ersten Fall zulässig (nicht für die Folgefälle von GetFollowingTile)
                                    IntersectInformation ii;

                                    if (!tileCenter.GeometryCollision(ray, out ii, out oid))
                                    {
                                        continue;
                                    }
                                    fDist = ii.Distance;
                                    intersectionCandidates.Add(new SC.Pair<CD.ModelUrl, IntersectInformation>(url, ii), oid);
                                    continue;
                                }
                            }
                        }

                        // Default value, so the key below is defined even if the loop ends without
                        // a hit.
                        IntersectInformation ii2 = new IntersectInformation();
                        // oid is null on every path that reaches this loop. The loop ends on the
                        // first hit, or when the walk leaves the valid range.
                        while (oid == null)
                        {
                            if (!tileCenter.IsEmpty && tileCenter.GeometryBox.RayIntersects(ray))
                            {
                                if (tileCenter.GeometryCollision(ray, out ii2, out oid))
                                {
                                    break;
                                }
                            }

                            if (!this.GetFollowingTile(iVariant, url, ray, tileCenter.IdxGlobal, out tileCenter))
                            {
                                break;
                            }
                        }

                        // Only a hit is recorded; a URL with no hit adds nothing.
                        if (oid != null)
                        {
                            intersectionCandidates[new SC.Pair<CD.ModelUrl, IntersectInformation>(url, ii2)] = oid;
                        }
                    }
                }
                
            }
            // Unlike CollisionSegments, fDist is taken from the winning candidate, and sorting
            // runs even when there is only one candidate.
            if (intersectionCandidates.Keys.Count > 0)
            {
                List<SC.Pair<CD.ModelUrl, IntersectInformation>> lstFinalNearestNeighbours = new List<SC.Pair<CD.ModelUrl, IntersectInformation>>(intersectionCandidates.Keys);
                lstFinalNearestNeighbours.Sort(_intersectionComparer);
                fDist = lstFinalNearestNeighbours[0].value2.Distance;
                return intersectionCandidates[lstFinalNearestNeighbours[0]];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Overlay counterpart of CollisionSegments: the same walk over overlay grids and their
        /// overlapping and overlapped neighbours, with param passed to each grid's triangle test.
        /// Variants run from CD.GlobalGridIdx.NoVariant upward. A variant without overlays is
        /// skipped before any grid index is computed.
        /// </summary>
        private IObjectId CollisionOverlays(bool[] enablesVariants, Ray ray, CollisionParam param, out float fDist)
        {
            fDist = float.MaxValue;

            Dictionary<SC.Pair<CD.ModelUrl, IntersectInformation>, IObjectId> resIntersectionCandidates = new Dictionary<SC.Pair<CD.ModelUrl, IntersectInformation>, IObjectId>();
            // Starts at NoVariant so that variant-less overlays are included; a separate start
            // grid index is computed for each variant.
            for (int iVariant = CD.GlobalGridIdx.NoVariant; iVariant < enablesVariants.Length; iVariant++)
            {
                if (!_overlayGridManager.VariantHasOverlays(iVariant)) { continue; }

                CD.GlobalGridIdx globalGridCenter = _overlayGridManager.GetGridIdx(ray.Position, iVariant);

                // The NoVariant comparison comes first, so enablesVariants is never indexed with
                // NoVariant and those overlays are tested regardless of the enabled flags.
                if (iVariant == CD.GlobalGridIdx.NoVariant || enablesVariants[iVariant])
                {
                    IObjectId oid = null;
                    OverlayGrid gridCenter;
                    OverlayGrid lastHitGrid = null;
                    // Grid validity is checked by the block manager, while the grids themselves
                    // come from the overlay manager.
                    if (!_blockManager.IsGridIndexValid(globalGridCenter))
                    {
                        // Grid existiert nicht
                        if (GetFollowingGrid(ray, globalGridCenter, out gridCenter))
                        {
                            // Test ok
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        gridCenter = _overlayGridManager.GetGrid(globalGridCenter, false);
                        if (gridCenter == null)
                        {
                            if (ray.Direction.X == 0)
                            {
                                if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Z == 0)
                                {
                                    continue;
                                }
                                if (Shared.Classes.Location.UpAxis != Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Y == 0)
                                {
                                    continue;
                                }
                            }
                            if (GetFollowingGrid(ray, globalGridCenter, out gridCenter))
                            {
                                // Test ok
                            }
                            else
                            {
                                continue;
                            }
                        }

                        if (ray.Direction.X == 0)
                        {
                            if ((Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Z == 0)
                                || (Shared.Classes.Location.UpAxis != Shared.Classes.CoordinateSystemAxis.YUp_RightHanded && ray.Direction.Y == 0))
                            {
                                // nur im ersten Fall zulässig (nicht für die Folgefälle von GetFollowingGrid)
                                IntersectInformation ii;

                                if (!gridCenter.GeometryCollision(ray, param, out ii, out oid))
                                {
                                    continue;
                                }

                                // The key uses the URL of the hit id, because grid walks have no
                                // URL of their own.
                                resIntersectionCandidates.Add(new SC.Pair<CD.ModelUrl, IntersectInformation>(oid.Url, ii), oid);
                                fDist = ii.Distance;
                                continue;
                            }
                        }
                    }

                    Dictionary<OverlayGrid, OverlayGrid> checkedGrids = new Dictionary<OverlayGrid, OverlayGrid>();
                    Dictionary<IntersectInformation, IObjectId> intersectionCandidates = new Dictionary<IntersectInformation, IObjectId>();
                    bool fMinTriangleFound = false;
                    bool continueToWalkThrough = false;
                    // Same continuation rule as in CollisionSegments: keep going until a hit
                    // exists, and after a neighbour hit until the last hit grid's box lies beyond
                    // the hit distance.
                    while (intersectionCandidates.Count == 0 || (fMinTriangleFound && continueToWalkThrough))
                    {
                        if (!checkedGrids.ContainsKey(gridCenter))
                        {
                            // center grid did not yet contain the triangle -> check it
                            checkedGrids.Add(gridCenter, gridCenter);
                            IntersectInformation ii;
                            if (!gridCenter.IsEmpty && gridCenter.GeometryBox.RayIntersects(ray))
                            {
                                if (gridCenter.GeometryCollision(ray, param, out ii, out oid))
                                {
                                    // The indexer is used, so an equal IntersectInformation
                                    // replaces the previous id instead of throwing.
                                    intersectionCandidates[ii] = oid;
                                    fDist = Math.Min(fDist, ii.Distance);
                                    lastHitGrid = gridCenter;
                                }
                            }
                        }

                        int idx = 0;
                        List<KeyValuePair<OverlayGrid, float>> sortedGridCandidates = new List<KeyValuePair<OverlayGrid, float>>();
                        FillSortedGridCandidates(gridCenter.OverlappingGrids, sortedGridCandidates, checkedGrids, ray, fDist);
                        FillSortedGridCandidates(gridCenter.OverlappedGrids, sortedGridCandidates, checkedGrids, ray, fDist);

                        while (idx < sortedGridCandidates.Count)
                        {
                            OverlayGrid nextGrid = sortedGridCandidates[idx].Key;
                            IntersectInformation ii = new IntersectInformation();
                            ii.Distance = float.MaxValue;
                            if (!checkedGrids.ContainsKey(nextGrid))
                            {
                                if (nextGrid.GeometryCollision(ray, param, out ii, out oid))
                                {
                                    intersectionCandidates[ii] = oid;
                                    fDist = Math.Min(fDist, ii.Distance);
                                    fMinTriangleFound = true;
                                    continueToWalkThrough = true;
                                    checkedGrids.Add(nextGrid, nextGrid);
                                    lastHitGrid = nextGrid;
                                    break;
                                }
                                checkedGrids.Add(nextGrid, nextGrid);
                            }
                            idx++;
                        }

                        foreach (var kvp in intersectionCandidates)
                        {
                            resIntersectionCandidates[new SC.Pair<CD.ModelUrl, IntersectInformation>(kvp.Value.Url, kvp.Key)] = kvp.Value;
                        }

                        // Steps on from the current grid's own index, which carries its variant
                        // into the walk.
                        if (!GetFollowingGrid(ray, gridCenter.Idx, out gridCenter))
                        {
                            break;
                        }

                        if (fMinTriangleFound && (DistanceToBox(ray.Position, lastHitGrid.GeometryBox) > fDist))
                        {
                            continueToWalkThrough = false;
                        }
                    }
                }

            }
            if (resIntersectionCandidates.Keys.Count > 0)
            {
                if (resIntersectionCandidates.Keys.Count == 1)
                {
                    Dictionary<SC.Pair<CD.ModelUrl, IntersectInformation>, IObjectId>.ValueCollection.Enumerator vce = resIntersectionCandidates.Values.GetEnumerator();
                    vce.MoveNext();
                    return vce.Current;
                }
                List<SC.Pair<CD.ModelUrl, IntersectInformation>> lstFinalNearestNeighbours = new List<SC.Pair<CD.ModelUrl, IntersectInformation>>(resIntersectionCandidates.Keys);
                lstFinalNearestNeighbours.Sort(_intersectionComparer);
                return resIntersectionCandidates[lstFinalNearestNeighbours[0]];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Hides one segment triangle. It can hide the triangle from collision through the segment,
        /// and from rendering by zeroing its three index-buffer entries, which makes it degenerate.
        /// The original indices are kept in HiddenTriangles for RestoreObject. Only
        /// SegmentTriangleId is accepted, and an unloaded segment leaves nothing recorded.
        /// </summary>
        internal void HideObject(IObjectId ioId, bool bHideInCollision, bool bHideInRendering)
        {
            if (!(ioId is SegmentTriangleId))
            {
                throw new RuntimeException("Can only hide Triangles");
            }
            SegmentTriangleId stid = (SegmentTriangleId)ioId;
            Segment segment = this._blockManager.GetSegment(stid.Variant, stid.ParentSegmentIndex, ioId.Url);
            if (segment != null)
            {
                // Locks the segment first and then its index buffer, the same order the other hide
                // and restore methods use.
                lock (segment)
                {
                    lock (segment.Indices)
                    {
                        if (bHideInCollision)
                        {
                            segment.HideTriangle(stid.Index);
                        }

                        // stid.Index is relative to the start of the main geometry part, so adding
                        // StartIndex gives the absolute position in the buffer.
                        int startIdx = segment.GeometryPartsMain[0].StartIndex;

                        int[] idxBackup = new int[3];
                        // The byte offset is the element position times the element size: 2 bytes
                        // for 16-bit indices, 4 for 32-bit. Example: StartIndex 600 and Index 30
                        // give byte offset 1260 for 16-bit and 2520 for 32-bit.
                        if (segment.Indices.IndexElementSize == IndexElementSize.SixteenBits)
                        {
                            short[] idxData = new short[idxBackup.Length];
                            segment.Indices.GetData<short>((int)(startIdx + stid.Index) * 2, idxData, 0, idxData.Length);
                            idxBackup[0] = idxData[0];
                            idxBackup[1] = idxData[1];
                            idxBackup[2] = idxData[2];
                            // The zeros are always prepared but only written when bHideInRendering
                            // is set; the backup is recorded either way.
                            idxData[0] = idxData[1] = idxData[2] = 0;
                            if (bHideInRendering)
                            {
                                segment.Indices.SetData<short>((int)(startIdx + stid.Index) * 2, idxData, 0, idxData.Length);
                            }
                        }
                        else
                        {
                            int[] idxData = new int[idxBackup.Length];
                            segment.Indices.GetData<int>((int)(startIdx + stid.Index) * 4, idxData, 0, idxData.Length);
                            idxBackup[0] = idxData[0];
                            idxBackup[1] = idxData[1];
                            idxBackup[2] = idxData[2];
                            idxData[0] = idxData[1] = idxData[2] = 0;
                            if (bHideInRendering)
                            {
                                segment.Indices.SetData<int>((int)(startIdx + stid.Index) * 4, idxData, 0, idxData.Length);
                            }
                        }
                        // Dictionary.Add throws if the same triangle id is already hidden.
                        this.HiddenTriangles.Add(stid, idxBackup);
                    }
                }
            }
        }

        /// <summary>
        /// Hides a building from collision and rendering, and registers it so that later loads of
        /// its geometry are hidden too. A building that is already registered is left unchanged.
        /// </summary>
        internal void HideBuilding(BuildingId bId)
        {
            this.HideBuilding(bId, null, false, true);
        }

        /// <summary>
        /// Copies the building's triangles, up to maxTriangles, out of its parent segment. Requires
        /// the parent segment index to be set. Any exception is logged and, like an unloaded
        /// segment, yields null for all three outputs. GetStartIndices may fill bId.Id as a side
        /// effect.
        /// </summary>
        internal void GetBuildingBuffer(BuildingId bId, int maxTriangles, out ushort[] arrIB16, out int[] arrIB32, out Microsoft.Xna.Framework.Vector3[] arrVB)
        {
            // Without a parent segment index no segment can be looked up, so all three outputs end
            // up null.
            if (bId.ParentId.ParentSegmentIndex != null)
            {
                Segment segment;
                if((segment = this._blockManager.GetSegment(bId.ParentId.Variant, bId.ParentId.ParentSegmentIndex, bId.Url)) != null)
                {
                    lock (segment)
                    {
                        try
                        {
                            List<SC.Pair<int>> startIndices = GetStartIndices(bId, segment);
                            segment.GetBuildingBuffer(startIndices, maxTriangles, out arrIB16, out arrIB32, out arrVB);
                            return;
                        }
                        catch (Exception e)
                        {
                            log4net.LogManager.GetLogger(GetType()).Warn("GetBuildingBuffer failed", e);
                        }
                    }
                }
            }

            arrIB16 = null;
            arrIB32 = null;
            arrVB = null;

        }

        /// <summary>
        /// Computes the bounding box of the building's index ranges within its parent segment. An
        /// unloaded segment or any exception gives a null box, and exceptions are swallowed without
        /// logging.
        /// </summary>
        internal void GetBuildingBox(BuildingId bId, out BoundingBox3D box)
        {
            Segment segment = this._blockManager.GetSegment(bId.ParentId.Variant, bId.ParentId.ParentSegmentIndex, bId.Url);
            if (segment != null)
            {
                lock (segment)
                {
                    try
                    {
                        List<SC.Pair<int>> startIndices = GetStartIndices(bId, segment);
                        segment.GetBoundingBox(startIndices, out box);
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            box = null;
        }

        /// <summary>
        /// Core of hiding a building. bCheckIfBuildingIsHidden is true for user calls: an already
        /// registered building returns at once, while a new one is registered with its backups and
        /// subscribed to the loader's load events. It is false for the load-event handlers, which
        /// hide the building in freshly loaded geometry and only fill an entry that still holds
        /// null. bCollisionOnly returns right after the collision hide, before any index change or
        /// registration.
        /// </summary>
        private void HideBuilding(BuildingId bId, Segment segment, bool bCollisionOnly, bool bCheckIfBuildingIsHidden)
        {
            BuildingStringOnVariant bsov = null;
            List<SC.Pair<int, int[]>> listOfIndexSetiOfHidden_orHide = null;
            if (!string.IsNullOrEmpty(bId.Id))
            {
                bsov = new BuildingStringOnVariant(bId);
                // perform is true when the building is already in HiddenBuildings; the list
                // fetched here is checked again at the end.
                bool perform = this.HiddenBuildings.TryGetValue(bsov, out listOfIndexSetiOfHidden_orHide);
                if (bCheckIfBuildingIsHidden & perform)
                {
                    return;
                }
                else if ((listOfIndexSetiOfHidden_orHide != null) & bCheckIfBuildingIsHidden)
                {
                    return;
                }
            }
            List<SC.Pair<int, int[]>> listOfIndexSetiOfHides = null;
            // No segment was passed, so the parent segment index is used; when that is not set,
            // the segment recorded for this building in LoadedBuildings is used instead.
            if (segment == null)
            {
                CD.GlobalSegmentIdx si = bId.ParentId.ParentSegmentIndex;
                if (si == null && bsov != null)
                {
                    ModelLoader.BuildingOnSegmentInfo helper;
                    if (this._modelLoader.LoadedBuildings.TryGetValue(bsov, out helper))
                    {
                        segment = helper.value2;
                        // Records the found segment as the building's parent, so later lookups by
                        // parent index succeed.
                        bId.ParentId.SetParentIdx(segment.IdxGlobal);
                        if (bId.Position == null)
                        {
                            // With no known position, the building is placed at the box center
                            // raised by half the box height in the third component.
                            bId.Position = segment.GeometryBox.Center + new SC.GeoVector3(0, 0, (segment.GeometryBox.Height / 2));
                        }
                    }
                }
                if (segment == null && si != null)
                {
                    segment = this._blockManager.GetSegment(bId.ParentId.Variant, si, bId.Url);
                }
            }
            if (segment != null)
            {
                lock (segment)
                {
                    lock (segment.Indices)
                    {
                        int numTryIdxBuffer = 5;  // test around for some frames
                        // XNA does not allow SetData on a buffer while it is set on the graphics
                        // device, so the buffer is detached first. There are up to five attempts,
                        // 20 ms apart; after the fifth failure the exception is rethrown.
                        while (segment.Indices.GraphicsDevice.Indices == segment.Indices)
                        {
                            try
                            {
                                segment.Indices.GraphicsDevice.Indices = null;
                                break;
                            }
                            catch (Exception)
                            {
                                // no end loop , because we are in renderering, maximum 5 frames
                                if (--numTryIdxBuffer > 0)
                                {
                                    System.Threading.Thread.Sleep(20);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }

                        // The ranges are relative to the main part start; GetStartIndices also
                        // fills bId.Id if it was missing.
                        List<SC.Pair<int>> listOfIndexSets_orHide = this.GetStartIndices(bId, segment);

                        // The collision hide happens before the index buffer is touched, which
                        // lets bCollisionOnly return right here.
                        segment.HideBuilding(listOfIndexSets_orHide);
                        if (bCollisionOnly)
                        {
                            // This return also skips the registration block at the end.
                            return;
                        }

                        int startIdxMain = segment.GeometryPartsMain[0].StartIndex;
                        listOfIndexSetiOfHides = new List<SC.Pair<int, int[]>>(listOfIndexSets_orHide.Count);

                        foreach (SC.Pair<int> idxSet in listOfIndexSets_orHide)
                        {
                            // One backup slot per index in the range; for example, a range of 30
                            // indices (10 triangles) backs up 30 values.
                            int[] idxBackup = new int[idxSet.value2];
                            if (segment.Indices.IndexElementSize == IndexElementSize.SixteenBits)
                            {
                                short[] idxData = new short[idxBackup.Length];
                                segment.Indices.GetData<short>((int)(startIdxMain + idxSet.value1) * 2, idxData, 0, idxData.Length);
                                idxData.CopyTo(idxBackup, 0);
                                for (int i = 0; i < idxData.Length; i++)
                                {
                                    idxData[i] = 0;
                                }
                                segment.Indices.SetData<short>((int)(startIdxMain + idxSet.value1) * 2, idxData, 0, idxData.Length);
                            }
                            else
                            {
                                int[] idxData = new int[idxBackup.Length];
                                segment.Indices.GetData<int>((int)(startIdxMain + idxSet.value1) * 4, idxData, 0, idxData.Length);
                                idxData.CopyTo(idxBackup, 0);
                                for (int i = 0; i < idxData.Length; i++)
                                {
                                    idxData[i] = 0;
                                }
                                segment.Indices.SetData<int>((int)(startIdxMain + idxSet.value1) * 4, idxData, 0, idxData.Length);
                            }
                            // Stores (range offset, original indices) so that RestoreBuilding can
                            // write them back to the same place.
                            listOfIndexSetiOfHides.Add(new SC.Pair<int, int[]>(idxSet.value1, idxBackup));
                        }
                    }
                }
            }
            // Rebuilds the key, because bId.Id may have been filled by GetStartIndices after the
            // first check.
            if (!string.IsNullOrEmpty(bId.Id))
            {
                bsov = new BuildingStringOnVariant(bId);
                if (bCheckIfBuildingIsHidden)
                {
                    // Remove followed by Add replaces any existing entry. The stored list is null
                    // when no segment was available, which marks the building as hidden pending
                    // load.
                    this.HiddenBuildings.Remove(bsov);
                    this.HiddenBuildings.Add(bsov, listOfIndexSetiOfHides);

                    // Subscribes to both load events for this key so that geometry streamed in
                    // later is hidden as well; RestoreBuilding removes these handlers.
                    this._modelLoader.BuildingLoaded[bsov] += OnBuildingLoaded;
                    this._modelLoader.CollisionLoaded[bsov] += OnCollisionLoaded;
                }
                else
                {
                    // Called from a load event: a null entry is filled with the backups just
                    // taken, and an existing list is kept.
                    if (listOfIndexSetiOfHidden_orHide == null)
                    {
                        this.HiddenBuildings[bsov] = listOfIndexSetiOfHides;
                    }
                }
            }
        }

        /// <summary>
        /// When a registered building's geometry loads, rebuilds its id from LoadedBuildings and
        /// hides it in the new segment with the registration check off.
        /// </summary>
        private void OnBuildingLoaded(object sender, BuildingStringOnVariant key, Segment args)
        {
            List<SC.Pair<int, int[]>> value;
            if (HiddenBuildings.TryGetValue(key, out value))
            {
                var bId = GetBuildingIdentifier(key);
                bId.Id = key.value1;
                HideBuilding(bId, args, false, false);
            }
        }

        /// <summary>
        /// Acts only for buildings whose entry is still null, meaning they were registered before
        /// any backup could be taken; these are hidden in the loaded segment.
        /// </summary>
        private void OnCollisionLoaded(object sender, BuildingStringOnVariant key, Segment args)
        {
            List<SC.Pair<int, int[]>> value;
            if (HiddenBuildings.TryGetValue(key, out value) && value == null)
            {
                var bId = GetBuildingIdentifier(key);
                bId.Id = key.value1;
                HideBuilding(bId, args, false, false);
            }
        }

        /// <summary>
        /// Undoes HideObject for one triangle: restores its collision state in the segment and
        /// writes the three saved indices back. Throws for non-triangle ids and for triangles that
        /// are not hidden. The entry is removed even when the segment is not loaded.
        /// </summary>
        internal void RestoreObject(IObjectId ioId)
        {
            if (!(ioId is SegmentTriangleId))
            {
                throw new RuntimeException("Can only restore Triangles");
            }
            SegmentTriangleId stid = (SegmentTriangleId)ioId;
            if (!HiddenTriangles.ContainsKey(stid))
            {
                throw new RuntimeException("Dreieck ist nicht versteckt");
            }

            int[] idxBackup = HiddenTriangles[stid];
            Segment segment = this._blockManager.GetSegment(stid.Variant, stid.ParentSegmentIndex, ioId.Url);
            if (segment != null)
            {
                lock (segment)
                {
                    lock (segment.Indices)
                    {
                        // The main part's MinIndex is passed to the segment together with the
                        // backed-up indices.
                        segment.RestoreObject(stid.Index, idxBackup, segment.GeometryPartsMain[0].MinIndex);
                        int startIdxMain = segment.GeometryPartsMain[0].StartIndex;
                        if (segment.Indices.IndexElementSize == IndexElementSize.SixteenBits)
                        {
                            short[] idxData = new short[3];
                            // Backups are stored as int, so for a 16-bit buffer they are narrowed
                            // back to short, matching how they were read.
                            idxData[0] = (short)idxBackup[0];
                            idxData[1] = (short)idxBackup[1];
                            idxData[2] = (short)idxBackup[2];
                            segment.Indices.SetData<short>((int)(startIdxMain + stid.Index) * 2, idxData, 0, 3);
                        }
                        else
                        {
                            // 32-bit buffer: the int backup is written directly at byte offset
                            // (StartIndex + Index) * 4.
                            segment.Indices.SetData<int>((int)(startIdxMain + stid.Index) * 4, idxBackup, 0, 3);
                        }
                    }
                }
            }
            HiddenTriangles.Remove(stid);
        }

        /// <summary>
        /// Undoes HideBuilding. It unsubscribes the load handlers, restores collision, and writes
        /// every saved range back into the segment currently recorded in LoadedBuildings. An empty
        /// id returns silently and an id that is not hidden throws. In every other case the entry
        /// is removed, even when no segment or no backup exists.
        /// </summary>
        internal void RestoreBuilding(BuildingId bId)
        {
            if (string.IsNullOrEmpty(bId.Id))
            {
                return;
            }

            BuildingStringOnVariant key = new BuildingStringOnVariant(bId);
            if (!HiddenBuildings.ContainsKey(key))
            {
                throw new RuntimeException("Buildins is not hidden");
            }

            this._modelLoader.CollisionLoaded[key] -= OnCollisionLoaded;
            this._modelLoader.BuildingLoaded[key] -= OnBuildingLoaded;

            List<SC.Pair<int, int[]>> HiddenBuilding = HiddenBuildings[key];
            Segment segment = null;
            // LoadedBuildings is locked for the lookup, as in GetBuildingIdentifier.
            lock (_modelLoader.LoadedBuildings)
            {
                ModelLoader.BuildingOnSegmentInfo idx2Segm;
                if (this._modelLoader.LoadedBuildings.TryGetValue(key, out idx2Segm))
                {
                    segment = idx2Segm.value2;
                }
            }
            if (segment != null && HiddenBuilding != null)
            {
                lock (segment)
                {
                    // The collision restore happens before the buffer is detached and rewritten.
                    segment.RestoreBuilding(HiddenBuilding, segment.GeometryPartsMain[0].MinIndex);
                    lock (segment.Indices)
                    {
                        // Same detach-and-retry as in HideBuilding: up to five attempts, 20 ms
                        // apart, then the exception is rethrown.
                        int numTryIdxBuffer = 5;
                        while (segment.Indices.GraphicsDevice.Indices == segment.Indices)
                        {
                            try
                            {
                                segment.Indices.GraphicsDevice.Indices = null;
                                break;
                            }
                            catch (Exception)
                            {
                                // no end loop , because we are in renderering, maximum 5 frames
                                if (--numTryIdxBuffer > 0)
                                {
                                    System.Threading.Thread.Sleep(20);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }

                        int startIdx = segment.GeometryPartsMain[0].StartIndex;
                        foreach (SC.Pair<int, int[]> idxSet in HiddenBuilding)
                        {
                            // i is the range offset from the main part start, recorded at hide
                            // time.
                            int i = idxSet.value1;
                            int[] idxBackup = idxSet.value2;
                            if (segment.Indices.IndexElementSize == IndexElementSize.SixteenBits)
                            {
                                short[] idxData = new short[idxBackup.Length];
                                for (int j = 0; j < idxBackup.Length; j++)
                                {
                                    idxData[j] = (short)idxBackup[j];
                                }
                                segment.Indices.SetData<short>((int)(startIdx + i) * 2, idxData, 0, idxData.Length);
                            }
                            else
                            {
                                segment.Indices.SetData<int>((int)(startIdx + i) * 4, idxBackup, 0, idxBackup.Length);
                            }
                        }
                    }
                }
            }
            HiddenBuildings.Remove(key);
        }


        /// <summary>
        /// True for any registered building, including one whose backup list is still null.
        /// </summary>
        internal bool IsBuildingHidden(BuildingId bId)
        {
            BuildingStringOnVariant key = new BuildingStringOnVariant(bId);
            return HiddenBuildings.ContainsKey(key);
        }

        /// <summary>
        /// Returns vector/normal Null if OId is not a triangle
        /// </summary>
        internal SlimMath.Vector3 GetObjectNormal(TriangleIdBase oIdbase)
        {
            // The triangle is read from the parent segment for SegmentTriangleId, or from the TIN
            // tile for TINTriangleId. Any other id type, an unloaded parent or an unknown triangle
            // gives the zero vector. The normal is the normalized cross product of the edges b-a
            // and c-b; for a=(0,0,0), b=(1,0,0), c=(1,1,0) that is (0,0,1).
            AbstractRaster rast = null;
            if (oIdbase is SegmentTriangleId)
            {
                SegmentTriangleId stid = (SegmentTriangleId)oIdbase;
                rast = this._blockManager.GetSegment(stid.Variant, stid.ParentSegmentIndex, oIdbase.Url);
            }
            else if (oIdbase is TINTriangleId)
            {
                TINTriangleId tinTriangleId = (TINTriangleId)oIdbase;
                rast = this._blockManager.GetTINTile(tinTriangleId.Variant, tinTriangleId.ParentSegmentIndex, oIdbase.Url);
            }
            if (rast != null)
            {
                // The raster is locked while the triangle is read, the same object lock the hide
                // and restore paths take on segments.
                lock (rast)
                {
                    SlimMath.Vector3 c3;
                    SlimMath.Vector3 b3;
                    SlimMath.Vector3 a3;
                    if (rast.GetTriangle(oIdbase.Index, out a3, out b3, out c3))
                    {
                        var n1 = b3 - a3;
                        var n2 = c3 - b3;

                        // The orientation follows the vertex order, so swapping two vertices flips
                        // the normal.
                        var n3 = SlimMath.Vector3.Cross(n1, n2);
                        n3.Normalize();
                        return n3;
                    }
                    else
                    {
                        return SlimMath.Vector3.Zero;
                    }
                }
            }
            else
            {
                return SlimMath.Vector3.Zero;
            }
        }

        /// <summary>
        /// Builds a BuildingId from a loader record, where value1 is an absolute index in the
        /// segment's buffer and is made relative to the main part start. The position is the
        /// collision object's vertex at that index, or the origin when there is no collision
        /// object. The Id string is left unset.
        /// </summary>
        internal BuildingId GetBuildingIdentifier(ModelLoader.BuildingOnSegmentInfo info)
        {
            int allFaceBasedIdxOnSegm = info.value1;
            Segment segment = info.value2;
            int faceIdxOnSegm = allFaceBasedIdxOnSegm - segment.GeometryPartsMain[0].StartIndex;
            SlimMath.Vector3 vec = new SlimMath.Vector3(0, 0, 0);
            if (segment.CollisionObject != null)
            { vec = segment.CollisionObject.GetVertex(faceIdxOnSegm); }
            // Only the first vertex is supplied; the other two corners are passed as null.
            BuildingId bId = new BuildingId(new SegmentTriangleId(faceIdxOnSegm, segment.Variant, new Shared.Classes.Location(vec), null, null, info.value2.Url, info.value2.IdxGlobal));
            // Id wird nicht gesetzt, kann hier aber nicht ermittelt werden
            return bId;
        }

        /// <summary>
        /// Converts a hit id to a BuildingId. Null gives null and a BuildingId is returned as is. A
        /// SegmentTriangleId is wrapped, with its Id resolved when the parent is set. Any other
        /// type throws.
        /// </summary>
        internal BuildingId GetBuildingIdentifier(IObjectId oid)
        {
            if (oid == null)
                return null;

            if (oid is BuildingId) { return (oid as BuildingId); }
            if (oid is SegmentTriangleId)
            {
                SegmentTriangleId sTId = (SegmentTriangleId)oid;
                BuildingId bId = new BuildingId(sTId);
                if (sTId != null && sTId.IsParentSet)
                {
                    BuildingStringOnVariant s = this.GetSemanticGroupId(sTId, null);
                    if (s != null)
                        bId.Id = s.value1;
                }
                return bId;
            }
            throw new NotImplementedException("Unknown IObjectId");
        }

        /// <summary>
        /// Looks up a building key in LoadedBuildings and rebuilds a triangle id from the stored
        /// segment and index, resolving the Id string from the bindings. Returns null when the
        /// building is not loaded.
        /// </summary>
        internal BuildingId GetBuildingIdentifier(BuildingStringOnVariant id)
        {
            bool suc;
            ModelLoader.BuildingOnSegmentInfo l;
            lock (this._modelLoader.LoadedBuildings)
            {
                suc = this._modelLoader.LoadedBuildings.TryGetValue(id, out l);
            }
            if (suc)
            {
                Segment s = l.value2;
                int relativIndex = l.value1 - s.GeometryPartsMain[0].StartIndex;
                Shared.Classes.Location loc = null;
                if (s.CollisionObject != null) { loc = new Shared.Classes.Location(s.CollisionObject.GetVertex(relativIndex)); }

                SegmentTriangleId segmTriId = new SegmentTriangleId(
                    iIndex: relativIndex, // Index des Fläche (also Dreiecks) als Dreiecks-Nummer relativ zum Segment
                    iVariant: s.Variant, // aktuelle Version des Segments (der Straße)
                    pos1: loc, // Koordinate des Vertex, der zum Idx gehört
                    pos2: null, // zweiter Eckpunkt des Dreiecks: hier nicht bekannt (der Parent wird mit SetParentIdx gesetzt)
                    pos3: null, // dritter Eckpunkt des Dreiecks: hier nicht bekannt
                    url: s.Url, // Version, Dateiname, Ordner
                    globalSegmentIdx: s.IdxGlobal // globale id des Segments (eindeutig im System), Zahl im Ordner/Dateinamen
                );
                // GetSemanticGroupId receives the segment directly, so there is no second lookup
                // through the block manager.
                BuildingId bId = new BuildingId(segmTriId)
                {
                    Id = this.GetSemanticGroupId(segmTriId, s).value1
                };
                return bId;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Public form of the lookup, which lets the segment be fetched from the id.
        /// </summary>
        internal BuildingStringOnVariant GetSemanticGroupId(SegmentTriangleId id)
        {
            return GetSemanticGroupId(id, null);
        }

        /// <summary>
        /// Computes the axis-aligned box of a segment cell. The horizontal bounds come from the
        /// helper plus SegmentDimension, and the up axis spans the full float range so any height
        /// lies inside.
        /// </summary>
        private void GetSegmentRegion(CD.GlobalSegmentIdx globalSegmentIdx, out SlimMath.Vector3 min, out SlimMath.Vector3 max)
        {
            min.X = this.GetSegmentRegion_Helper(globalSegmentIdx.X);

            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded)
            {
                min.Y = float.MinValue;
                min.Z = this.GetSegmentRegion_Helper(globalSegmentIdx.Y);
            }
            else
            {
                min.Y = this.GetSegmentRegion_Helper(globalSegmentIdx.Y);
                min.Z = float.MinValue;
            }


            max.X = min.X + this._blockManager.SegmentDimension;
            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded)
            {
                max.Y = float.MaxValue;
                max.Z = min.Z + this._blockManager.SegmentDimension;
            }
            else
            {
                max.Y = min.Y + this._blockManager.SegmentDimension;
                max.Z = float.MaxValue;
            }
        }

        /// <summary>
        /// Maps a cell index to its lower bound. Indices skip 0: a positive n covers [(n-1)*D, n*D)
        /// and a negative n covers [n*D, (n+1)*D). With D = 100, index 1 starts at 0, index 2 at
        /// 100 and index -1 at -100.
        /// </summary>
        private float GetSegmentRegion_Helper(int iGlobalSegmentIdx)
        {
            if (iGlobalSegmentIdx > 0)
            {
                return (iGlobalSegmentIdx - 1) * this._blockManager.SegmentDimension;
            }
            else if (iGlobalSegmentIdx < 0)
            {
                return (iGlobalSegmentIdx - 0) * this._blockManager.SegmentDimension;
            }
            else
            {
                // Zero never names a cell, which is why the walks skip over it.
                throw new Exception("Error in Segment Indices: 0 noch allowed");
            }
        }

        /// <summary>
        /// Tile cell box, with the same layout as GetSegmentRegion but using TileDimension.
        /// </summary>
        private void GetTileRegion(CD.GlobalTileIdx globalTileIdx, out SlimMath.Vector3 min, out SlimMath.Vector3 max)
        {
            min.X = this.GetTileRegion_Helper(globalTileIdx.X);

            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded)
            {
                min.Y = float.MinValue;
                min.Z = this.GetTileRegion_Helper(globalTileIdx.Y);
            }
            else
            {
                min.Y = this.GetTileRegion_Helper(globalTileIdx.Y);
                min.Z = float.MinValue;
            }

            max.X = min.X + this._blockManager.TileDimension;
            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded)
            {
                max.Y = float.MaxValue;
                max.Z = min.Z + this._blockManager.TileDimension;
            }
            else
            {
                max.Y = min.Y + this._blockManager.TileDimension;
                max.Z = float.MaxValue;
            }
        }

        /// <summary>
        /// Same zero-skipping mapping as GetSegmentRegion_Helper, scaled by TileDimension.
        /// </summary>
        private float GetTileRegion_Helper(int iGlobalTileIdx)
        {
            if (iGlobalTileIdx > 0)
            {
                return (iGlobalTileIdx - 1) * this._blockManager.TileDimension;
            }
            else if (iGlobalTileIdx < 0)
            {
                return (iGlobalTileIdx - 0) * this._blockManager.TileDimension;
            }
            else
            {
                throw new Exception("Error in Tile Indices: 0 noch allowed");
            }
        }

        /// <summary>
        /// Overlay grid cell box using GridDimension; the index's variant does not affect the
        /// bounds.
        /// </summary>
        private void GetGridRegion(CD.GlobalGridIdx globalGridIdx, out SlimMath.Vector3 min, out SlimMath.Vector3 max)
        {
            min.X = this.GetGridRegion_Helper(globalGridIdx.X);

            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded)
            {
                min.Y = float.MinValue;
                min.Z = this.GetGridRegion_Helper(globalGridIdx.Y);
            }
            else
            {
                min.Y = this.GetGridRegion_Helper(globalGridIdx.Y);
                min.Z = float.MinValue;
            }

            max.X = min.X + this._blockManager.GridDimension;
            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.YUp_RightHanded)
            {
                max.Y = float.MaxValue;
                max.Z = min.Z + this._blockManager.GridDimension;
            }
            else
            {
                max.Y = min.Y + this._blockManager.GridDimension;
                max.Z = float.MaxValue;
            }
        }

        /// <summary>
        /// Same mapping for grid cells, scaled by GridDimension.
        /// </summary>
        private float GetGridRegion_Helper(int iGlobalGridIdx)
        {
            if (iGlobalGridIdx > 0)
            {
                return (iGlobalGridIdx - 1) * this._blockManager.GridDimension;
            }
            else if (iGlobalGridIdx < 0)
            {
                return (iGlobalGridIdx - 0) * this._blockManager.GridDimension;
            }
            else
            {
                throw new Exception("Error in Grid Indices: 0 noch allowed");
            }
        }
    }
}
