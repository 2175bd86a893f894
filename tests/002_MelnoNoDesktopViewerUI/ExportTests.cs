/*
 * Checks that the measuring tool's SketchUp export of one two-point polyline throws. The message
 * must start with the "initialization failed" resource text and contain the hint about the missing
 * application, and no file may be left behind. The resource texts are read by key, so the test
 * passes in any language.
 */
using System.Collections.Generic;
using System.IO;
using MelnoNo.DesktopViewer.Utils;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using CoordinateZ = NetTopologySuite.Geometries.CoordinateZ;
using Shared.Classes;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>The measuring tool's SketchUp export (SkpExporter stand-in).</summary>
    public class ExportTests
    {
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
            // The failed export must not leave a partly written file.
            Assert.False(File.Exists(strFile));
        }
    }
}
