using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.UI.General;
using Shared.Classes;
using Shared.XML.CompactCityFeature;
using Tests.MelnoNoBasicRuntime.Model;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// In the main window with a model that grants measuring, a path measured with the measuring
    /// window's service (the calls with which the window places a path's points) is listed in the
    /// window, and its item "Export as DXF > 3D polyline" writes the path: the file read back holds
    /// one 3D polyline on the measurement's layer with the path's vertices.
    /// </summary>
    public class MeasuringExportTests
    {
        [Fact]
        public void MeasuredPathIsWrittenAsDxfPolyline()
        {
            string folder = Ui.NewFolder();
            string ccf = MainWindowTests.WriteModelGranting(folder, ModelPermission.MEASURING);

            CityViewerForm main = null;
            try
            {
                main = MainWindowTests.OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                MainWindowTests.LoadModelAndWait(control, ccf);
                control.ShowMeasuringTool();
                Ui.WaitFor(() => false, 300);
                object form = Ui.Get<object>(Ui.Get<CityViewerControl>(main, "_ctrlViewer"), "_formMeasuring");
                var svc = Ui.Get<MeasuringService>(form, "_svcMeasuring");
                Assert.NotNull(svc);

                var points = new[] { new Location(350002m, 5600003m, 0m), new Location(350008m, 5600003m, 0m), new Location(350008m, 5600009m, 4m) };
                svc.Begin(MeasuringService.MeasuringMode.Path, 0.1f, Color.Red, false);
                svc.UpdateMeasure(points[0]);
                foreach (Location p in points)
                {
                    svc.UpdateMeasure(p);
                    svc.AddSegment(p);
                }
                svc.Stop();
                var grid = Ui.Get<DataGridView>(form, "_gvMeasurements");
                Assert.Equal(1, grid.Rows.Count);
                var m = (MeasuringService.Measurement)grid.SelectedRows[0].Tag;
                Assert.Equal(6 + Math.Sqrt(52), m.Length, 3);

                string dxf = Path.Combine(folder, "path.dxf");
                var shown = new List<string>();
                Func<Control, IEnumerable<string>> texts = null;
                texts = c => new[] { c.Text }.Concat(c.Controls.Cast<Control>().SelectMany(texts));
                Func<Form, bool> answer = f =>
                {
                    // the save dialog (Mono's form of a CommonDialog) gets the file name and is accepted
                    if (f.GetType().DeclaringType != typeof(CommonDialog))
                    {
                        shown.Add(string.Join(" | ", texts(f)));
                        return true;
                    }
                    Ui.Get<ComboBox>(Ui.Get<FileDialog>(f, "owner"), "fileNameComboBox").Text = dxf;
                    ((Button)f.AcceptButton).PerformClick();
                    return false;
                };
                using (new Ui.DialogWatcher(answer))
                {
                    Ui.Get<ToolStripMenuItem>(form, "_item3DPolyLineDxf").PerformClick();
                    Ui.WaitFor(() => shown.Count > 0);
                }
                // the message of success names the offset, the smallest coordinates written
                Assert.True(shown.Count == 1 && shown[0].Contains("X: 350002"), string.Join("; ", shown));

                // group code / value pairs, the entities after ENTITIES
                string[] lines = File.ReadAllLines(dxf);
                var pairs = Enumerable.Range(0, lines.Length / 2).Select(i => Tuple.Create(lines[2 * i].Trim(), lines[2 * i + 1].Trim())).ToList();
                var entities = pairs.SkipWhile(p => p.Item2 != "ENTITIES").Skip(1).TakeWhile(p => p.Item2 != "ENDSEC").ToList();
                Assert.Equal(new[] { "POLYLINE", "VERTEX", "VERTEX", "VERTEX", "SEQEND" }, entities.Where(p => p.Item1 == "0").Select(p => p.Item2));
                Assert.Equal(m.Name, entities.First(p => p.Item1 == "8").Item2);
                Func<string, double[]> values = code => entities.Where(p => p.Item1 == code).Skip(1).Select(p => double.Parse(p.Item2, CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(new double[] { 350002, 350008, 350008 }, values("10"));
                Assert.Equal(new double[] { 5600003, 5600003, 5600009 }, values("20"));
                Assert.Equal(new double[] { 0, 0, 4 }, values("30"));
            }
            finally
            {
                MainWindowTests.CloseMainWindow(main);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
