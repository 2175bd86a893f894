using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoNo.BasicRuntime.Pointcloud;
using MelnoNo.DesktopViewer.UI.General;
using Shared.CCF3;
using Shared.Classes;
using Shared.XML.CompactCityFeature;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// A point cloud of the (Y-up) test model with squares 1_1, 1_2 and -1_1 (square length 100
    /// from the model origin; model X runs west): a camera at the origin looking north sees across
    /// it and asks for the squares on both sides. The starting view loads squares before any camera move.
    /// </summary>
    public class PointCloudOriginViewTests
    {
        [Fact]
        public void ViewAcrossTheOriginAsksForSquaresOnBothSides()
        {
            string folder = Ui.NewFolder();
            string ccf = MainWindowTests.WriteModelGranting(folder, ModelPermission.EnableColoredPointcloud);
            var metadata = new PointCloudMetaData { OriginX = 350000, OriginY = 5600000, SquareLength = 100, MinIndexX = -1, MaxIndexX = 1, MinIndexY = 1, MaxIndexY = 2, MaxHeight = 10 };
            metadata.Squares = new[]
            {
                new Square { IndexX = 1, IndexY = 1, PositionCenterX = 349950, PositionCenterY = 5600050, PointCount = 1, MaxHeight = 10 },
                new Square { IndexX = 1, IndexY = 2, PositionCenterX = 349950, PositionCenterY = 5600150, PointCount = 1, MaxHeight = 10 },
                new Square { IndexX = -1, IndexY = 1, PositionCenterX = 350050, PositionCenterY = 5600050, PointCount = 1, MaxHeight = 10 }
            };
            Directory.CreateDirectory(Path.Combine(folder, CCF3Helper.PointCloudPath));
            metadata.Save(Path.Combine(folder, CCF3Helper.PointCloudPath, "pointcloud.metadata"));
            // each square's file: an empty octree header and one point
            foreach (Square s in metadata.Squares)
                using (var w = new BinaryWriter(File.Create(Path.Combine(folder, CCF3Helper.PointCloudPath, new GlobalSquareIdx(s.IndexX, s.IndexY) + ".cpc"))))
                {
                    new OctreeInfo { Nodes = new OctreeInfo.NodeInfo[0] }.Write(w);
                    w.Write(new byte[16]);
                }

            CityViewerForm main = null;
            try
            {
                main = MainWindowTests.OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                MainWindowTests.LoadModelAndWait(control, ccf);
                var pointClouds = control.Runtime.Model.PointCloudManager;
                Assert.True(Ui.WaitFor(() => pointClouds.IsPointCloudLoaded, 10000), "point cloud not loaded");
                // the starting view loads its squares without a camera move
                Assert.True(Ui.WaitFor(() => Ui.Get<System.Collections.IDictionary>(pointClouds, "_dicLoadedSquares").Count > 0, 5000), "no square loaded");

                control.Runtime.Camera.SetPositionAndDirection(new Location(350000m, 5599950m, 30m), new SlimMath.Vector3(0, -0.3f, 1));
                pointClouds.UpdatePCFrustumBox();
                float fMin, fMax;
                var asked = pointClouds.GetDistances(true, out fMin, out fMax).Keys.Select(d => d.BlockIndexX).Distinct().OrderBy(x => x);
                Assert.Equal(new[] { -1, 1 }, asked);
            }
            finally
            {
                MainWindowTests.CloseMainWindow(main);
            }
        }
    }
}
