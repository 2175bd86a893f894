/*
 * Turns a measurement's node list into well-known text and shows it in a read-only dialog. The
 * constructor calls ToWkt once, and the text box keeps that result. The Copy button and the Wkt
 * property both read the text box, so they give the same string. ToWkt chooses the geometry type
 * by looking for substrings in the mode's name and by counting the nodes. It hands the
 * coordinates, with heights, to NetTopologySuite for writing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Services;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Shared.UI.Forms;
using Location = Shared.Classes.Location;
using Point = System.Drawing.Point;

namespace MelnoNo.WebViewer.UI.Tools.Measuring
{
    /// <summary>
    /// Shows a measurement's nodes (geo coordinates) as well-known text, ready to copy: point
    /// measurements as MULTIPOINT, area, wall and triangle measurements as POLYGON, all others as
    /// LINESTRING.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WktDisplayForm : TemplateDialogForm
    {
        private readonly TextBox _textWkt;

        public WktDisplayForm(IList<Location> nodes, MeasuringService.MeasuringMode mode)
        {
            Text = "WKT";
            _lblTitle.Text = "Well-known text";
            // The mode's enum name appears as the dialog's description, the same name ToWkt tests.
            Description = mode.ToString();
            ClientSize = new Size(480, 300);
            _textWkt = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Location = new Point(12, HeaderHeight + 8),
                Size = new Size(456, 190),
                Text = ToWkt(nodes, mode)
            };
            var btnCopy = new Button { Text = "Copy", Location = new Point(312, 264) };
            // Copies the text box content as it is when the button is clicked. An empty result
            // from ToWkt puts an empty string on the clipboard.
            btnCopy.Click += (s, e) => Clipboard.SetText(_textWkt.Text);
            var btnClose = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(393, 264) };
            Controls.Add(_textWkt);
            Controls.Add(btnCopy);
            Controls.Add(btnClose);
            // Enter closes the dialog through the OK button.
            AcceptButton = btnClose;
        }

        public string Wkt
        {
            get { return _textWkt.Text; }
        }

        internal static string ToWkt(IList<Location> nodes, MeasuringService.MeasuringMode mode)
        {
            // Null or empty input gives an empty string, so the dialog opens with no text.
            if (nodes == null || nodes.Count == 0)
                return string.Empty;
            // Each node's geo X, Y and Z are cast to double and kept as a CoordinateZ, so the
            // written text has three ordinates per point.
            var coords = nodes.Select(n => new CoordinateZ((double)n.Geo.X, (double)n.Geo.Y, (double)n.Geo.Z)).ToList<Coordinate>();
            var factory = GeometryFactory.Default;
            string strMode = mode.ToString();
            Geometry geometry;
            // The point test comes first, and a single node always gives MULTIPOINT, even in an
            // area mode.
            if (strMode.Contains("Point") || coords.Count == 1)
                geometry = factory.CreateMultiPointFromCoords(coords.ToArray());
            else if ((strMode.Contains("Area") || strMode.Contains("Wall") || strMode.Contains("Triangle") || strMode.Contains("TIN")) && coords.Count >= 3)
            {
                // A polygon shell must be a closed ring, so the first coordinate is appended when
                // the last one differs from it in X and Y. For example, nodes A, B, C become A, B,
                // C, A. An area mode with only two nodes skips this branch and is written as a
                // LINESTRING.
                if (!coords[0].Equals2D(coords[coords.Count - 1]))
                    coords.Add(coords[0].Copy());
                geometry = factory.CreatePolygon(coords.ToArray());
            }
            else
                geometry = factory.CreateLineString(coords.ToArray());
            // Output dimension 3 makes the writer include Z.
            return new WKTWriter(3).Write(geometry);
        }
    }
}
