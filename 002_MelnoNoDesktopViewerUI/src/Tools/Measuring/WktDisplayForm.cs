using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Services;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Location = Shared.Classes.Location;

namespace MelnoNo.DesktopViewer.UI.Tools.Measuring
{
    /// <summary>
    /// Shows a measurement's nodes (geo coordinates with height) as well-known text, to be copied:
    /// points as MULTIPOINT, areas and walls as POLYGON (closed), all other measurements as
    /// LINESTRING.
    /// </summary>
    [ComVisible(false)]
    internal class WktDisplayForm : Form
    {
        public WktDisplayForm(IList<Location> listNodes, MeasuringService.MeasuringMode mode)
        {
            Text = "WKT";
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(480, 240);
            var text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = ToWkt(listNodes, mode) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom, Height = 28 };
            Controls.Add(text);
            Controls.Add(ok);
            AcceptButton = CancelButton = ok;
        }

        internal static string ToWkt(IList<Location> listNodes, MeasuringService.MeasuringMode mode)
        {
            var coords = listNodes.Select(l => new CoordinateZ((double)l.Geo.X, (double)l.Geo.Y, (double)l.Geo.Z)).Cast<Coordinate>().ToList();
            var factory = GeometryFactory.Default;
            Geometry geometry;
            if (mode == MeasuringService.MeasuringMode.Points || coords.Count == 1)
            {
                geometry = coords.Count == 1 ? (Geometry)factory.CreatePoint(coords[0]) : factory.CreateMultiPointFromCoords(coords.ToArray());
            }
            else if ((mode == MeasuringService.MeasuringMode.Area || mode == MeasuringService.MeasuringMode.Wall || mode == MeasuringService.MeasuringMode.TIN) && coords.Count >= 3)
            {
                coords.Add(coords[0].Copy());
                geometry = factory.CreatePolygon(coords.ToArray());
            }
            else
            {
                geometry = factory.CreateLineString(coords.ToArray());
            }
            return new WKTWriter(3).Write(geometry);
        }
    }
}
