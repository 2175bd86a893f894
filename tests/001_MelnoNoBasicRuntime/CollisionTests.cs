/*
 * Tests ray picking through the collision manager against the small model that SmallModelWriter
 * writes: one square of two triangles at height 0, spanning 0 to 10 in X and Z. Each model test
 * opens the model through OpenedModel, which runs a window's message loop until the given
 * condition holds. It then casts rays straight down from height 20 and checks which object is hit
 * and the distance reported. The CollisionParam flags passed differ per test and select which
 * kinds of object the ray may hit. Two tests need no model: one checks a parameter's overlay
 * flags, the other a resized box.
 */
using System;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;
using Shared.CCF3;
using SlimMath;
using Tests.MelnoNoBasicRuntime.Model;
using Xunit;
using Runtime = MelnoNo.BasicRuntime.BasicRuntime;

namespace Tests.MelnoNoBasicRuntime
{
    /// <summary>
    /// Picking: a ray through the opened small model hits the triangles of its square, through
    /// the collision manager, and names the object they belong to; a ray beside it hits nothing.
    /// A box overlay placed on the model is picked the same way, and so is a filled polygon feature
    /// whose render style shows its face only (as the road condition tool shows its parts).
    /// </summary>
    public class CollisionTests : ModelFolderTest
    {
        [Fact]
        public void RayPicksTheSquaresTriangles()
        {
            Exception failure;
            // The done condition waits for block 1_1 and its collision data, not just the block,
            // because this test casts a ray against the block's triangles.
            Runtime runtime = OpenedModel.Open(SmallModelWriter.Write(_dir), r => OpenedModel.LoadedBlock(r, new BlockIdx(1, 1))?.CollisionLoaded == true, out failure);
            // LoadedBlock gives null rather than throwing when the runtime or its model is
            // missing, so a failed open shows up in the asserts below.
            BlockGeometry block = OpenedModel.LoadedBlock(runtime, new BlockIdx(1, 1));
            try
            {
                Assert.Null(failure);
                Assert.NotNull(block);
                CityModel model = runtime.Model;
                var param = new CollisionParam(true, false, false);
                float fDist;

                // The ray starts at (4, 20, 6), inside the square's 0 to 10 range in X and Z, and
                // points down, so it meets the square at height 0 after 20 units.
                IObjectId hit = model.BlockManager.CollisionManager.Collision(new Ray(new Vector3(4, 20, 6), new Vector3(0, -1, 0)), param, out fDist);
                Assert.NotNull(hit);
                // The third argument compares to 3 decimal places.
                Assert.Equal(20f, fDist, 3);
                // value1 of the semantic group id is the object's string-table entry, "house-1".
                Assert.Equal(SmallModelWriter.ObjectId, model.GetSemanticGroupId(hit).value1);

                // X 14 lies past the square's edge at 10, so a miss gives null and leaves fDist at
                // float.MaxValue.
                Assert.Null(model.BlockManager.CollisionManager.Collision(new Ray(new Vector3(14, 20, 6), new Vector3(0, -1, 0)), param, out fDist));
                Assert.Equal(float.MaxValue, fDist);
            }
            finally
            {
                // runtime stays null if the window's Shown handler never created it. Disposing in
                // finally releases the one-per-process runtime even when an assert fails.
                if (runtime != null)
                    runtime.Dispose();
            }
        }

        [Fact]
        public void NoOverlayKindIsPickedWhenAllAreOff()
        {
            // With the last four of the six flags false, neither overlay kind is enabled.
            var param = new CollisionParam(true, true, false, false, false, false);
            Assert.False(param.ColideWithStockOverlays);
            Assert.False(param.ColideWithVectorOverlays);
        }

        [Fact]
        public void ResizedBoxStillHoldsItsCentre()
        {
            // The box runs from (0,0,0) to (2,2,2), so its centre is (1,1,1).
            var box = new BoundingBox3D(new Vector3(0, 0, 0), new Vector3(2, 2, 2));
            box.Width = 4;
            box.Height = 4;
            box.Depth = 4;
            Assert.True(box.IsInBox(new Vector3(1, 1, 1)));
            // A size of 4 around the centre (1,1,1) spans -1 to 3 on each axis. X -0.5 lies
            // outside both the first box and a box grown from its minimum corner (0 to 4), so only
            // a box kept on its centre passes.
            Assert.True(box.IsInBox(new Vector3(-0.5f, 2.5f, 2.5f)));
        }

        [Fact]
        public void RayPicksABoxOverlayAndAPolygonFeatureShownByItsFace()
        {
            Exception failure;
            Runtime runtime = OpenedModel.Open(SmallModelWriter.Write(_dir), r => OpenedModel.LoadedBlock(r, new BlockIdx(1, 1)) != null, out failure);
            try
            {
                Assert.Null(failure);
                CityModel model = runtime.Model;
                // The box spans 2 to 8 in X and Z and 0 to 10 in height, so the downward ray from
                // 20 meets its top at 10.
                var box = new BoundingBox3D(new Vector3(2, 0, 2), new Vector3(8, 10, 8));
                var overlay = model.OverlayManager.CreateBox(box, Microsoft.Xna.Framework.Graphics.Color.Red, BoxGeometryCenterPosition.Center, Overlay.OverlayKind.Stock);
                var param = new CollisionParam(false, false, true);
                float fDist;

                IObjectId hit = model.BlockManager.CollisionManager.Collision(new Ray(new Vector3(4, 20, 6), new Vector3(0, -1, 0)), param, out fDist);
                Assert.NotNull(hit);
                Assert.Equal(10f, fDist, 3);
                Assert.Same(overlay, hit);

                // a filled polygon beside the box, narrowed to its face as the road condition tool narrows its parts
                var geo = new Shared.Classes.Location(new Vector3(30, 0, 30)).Geo;
                // {0} and {2} are the X bounds and {1} and {3} the Y bounds: a ring of five
                // points, closed on its first, 4 units wide around the geo point of (30, 0, 30).
                string strWkt = string.Format(System.Globalization.CultureInfo.InvariantCulture, "POLYGON(({0} {1},{0} {3},{2} {3},{2} {1},{0} {1}))", geo.X - 2, geo.Y - 2, geo.X + 2, geo.Y + 2);
                var feature = model.OverlayManager.CreateFeatureFromWkt(strWkt, Microsoft.Xna.Framework.Graphics.Color.Red, CityViewer.XML.Types.SimpleFeatureStyle.LineStringPolygon, Overlay.OverlayKind.Dynamic, 0.1f);
                feature.RenderStyle = CityViewer.XML.Types.SimpleFeatureStyle.Polygon;
                // (30.5, 30.3) lies within 2 of the polygon's centre, and the distance of 20 puts
                // its face at height 0.
                hit = model.BlockManager.CollisionManager.Collision(new Ray(new Vector3(30.5f, 20, 30.3f), new Vector3(0, -1, 0)), new CollisionParam(false, false, false, false, true), out fDist);
                Assert.Same(feature, hit);
                Assert.Equal(20f, fDist, 3);

                // a line made through the two-argument WKT call is added once, and picked on its band
                int iDynamic = model.OverlayManager.DynamicOverlayCount;
                geo = new Shared.Classes.Location(new Vector3(50, 0, 50)).Geo;
                // The line runs from 2 below to 2 above the point's geo X, at its geo Y.
                var line = model.OverlayManager.CreateFeatureFromWkt(string.Format(System.Globalization.CultureInfo.InvariantCulture, "LINESTRING({0} {1},{2} {1})", geo.X - 2, geo.Y, geo.X + 2), Overlay.OverlayKind.Dynamic);
                Assert.Equal(iDynamic + 1, model.OverlayManager.DynamicOverlayCount);
                // X 50.5 lies within the line's span of 48 to 52, and the flags are those used for
                // the polygon.
                hit = model.BlockManager.CollisionManager.Collision(new Ray(new Vector3(50.5f, 20, 50), new Vector3(0, -1, 0)), new CollisionParam(false, false, false, false, true), out fDist);
                Assert.Same(line, hit);
            }
            finally
            {
                if (runtime != null)
                    runtime.Dispose();
            }
        }

        [Fact]
        public void ColoredBoxIsPickedWithoutTheDistanceLimitAndWhereItWasMoved()
        {
            Exception failure;
            Runtime runtime = OpenedModel.Open(SmallModelWriter.Write(_dir), r => OpenedModel.LoadedBlock(r, new BlockIdx(1, 1)) != null, out failure);
            try
            {
                Assert.Null(failure);
                CityModel model = runtime.Model;
                var box = new BoundingBox3D(new Vector3(2, 0, 2), new Vector3(8, 10, 8));
                var overlay = model.OverlayManager.CreateBox(box, Microsoft.Xna.Framework.Graphics.Color.Red, BoxGeometryCenterPosition.Center, Overlay.OverlayKind.Stock);
                var param = new CollisionParam(false, false, true);
                float fDist;

                // the user turned the distance limit off
                runtime.UseMaxCollisionDistance = false;
                // The same box and ray as before still give 10 with the limit off.
                Assert.Same(overlay, model.BlockManager.CollisionManager.Collision(new Ray(new Vector3(4, 20, 6), new Vector3(0, -1, 0)), param, out fDist));
                Assert.Equal(10f, fDist, 3);

                // moved 20 along X, the box is picked at its new place only
                overlay.X += 20;
                // Moved by 20, the box spans 22 to 28 in X, so a ray at X 24 hits it and one at X
                // 4 no longer does.
                Assert.Same(overlay, model.BlockManager.CollisionManager.Collision(new Ray(new Vector3(24, 20, 6), new Vector3(0, -1, 0)), param, out fDist));
                Assert.Null(model.BlockManager.CollisionManager.Collision(new Ray(new Vector3(4, 20, 6), new Vector3(0, -1, 0)), param, out fDist));
            }
            finally
            {
                if (runtime != null)
                    runtime.Dispose();
            }
        }
    }
}
