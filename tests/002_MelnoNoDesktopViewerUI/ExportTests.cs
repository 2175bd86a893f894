using System.Collections.Generic;
using System.IO;
using MelnoNo.DesktopViewer.Utils;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using CoordinateZ = NetTopologySuite.Geometries.CoordinateZ;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using Shared.Classes;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>The measuring tool's exports: DXF (netDxf stand-in) and SketchUp (SkpExporter stand-in).</summary>
    public class ExportTests
    {
        [Fact]
        public void DxfFilesAreWrittenAndReadBack()
        {
            string strFile = Path.Combine(Ui.NewFolder(), "lines.dxf");
            var doc = new DxfDocument();
            var layer = new Layer("Measurements");
            doc.AddEntity(new Point(new Vector3(1, 2, 3)) { Layer = layer });
            doc.AddEntity(new Polyline(new[] { new PolylineVertex(0, 0, 0), new PolylineVertex(10, 0, 5), new PolylineVertex(10, 10, 5) }, false) { Layer = layer });
            doc.Save(strFile);

            string strText = File.ReadAllText(strFile);
            Assert.Contains("SECTION", strText);
            Assert.Contains("Measurements", strText);
            Assert.EndsWith("EOF", strText.TrimEnd());

            DxfDocument back = DxfDocument.Load(strFile);
            Assert.Single(back.Points);
            Assert.Equal(3, back.Points[0].Location.Z, 6);
            Assert.Single(back.Polylines);
            Assert.Equal(3, back.Polylines[0].Vertexes.Count);
            Assert.Equal(10, back.Polylines[0].Vertexes[2].Location.Y, 6);
        }

        [Fact]
        public void SketchUpExportReportsThatItCannotWrite()
        {
            string strFile = Path.Combine(Ui.NewFolder(), "lines.skp");
            var lines = new List<Pair<string, IList<Coordinate>>>
            {
                new Pair<string, IList<Coordinate>>("line 1", new List<Coordinate> { new CoordinateZ(0, 0, 0), new CoordinateZ(1, 1, 1) })
            };
            var ex = Assert.ThrowsAny<System.Exception>(() => SkpExporter.ExportPolylines(strFile, lines));
            Assert.StartsWith(Ui.Res(typeof(SkpExporter), "strSkpExporterInitializationFailed"), ex.Message);
            Assert.Contains(Ui.Res(typeof(SkpExporter), "strSkpApplicationMissingHint"), ex.Message);
            Assert.False(File.Exists(strFile));
        }
    }
}
