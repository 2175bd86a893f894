// Stand-in for SharpMap.Layers.VectorLayer (not served): draws the provider's geometries (points, lines,
// polygons and their collections) with a VectorStyle, reprojected by CoordinateTransformation when set.
// See ../Map.cs.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using NetTopologySuite.Geometries;
using SharpMap.Data.Providers;
using SharpMap.Styles;

namespace SharpMap.Layers
{
    public class VectorLayer : Layer
    {
        public VectorLayer(string layerName) : this(layerName, null)
        {
        }

        public VectorLayer(string layerName, IProvider dataSource) : base(layerName)
        {
            DataSource = dataSource;
            Style = new VectorStyle();
            if (dataSource != null) SRID = dataSource.SRID;
        }

        public IProvider DataSource { get; set; }

        public VectorStyle Style { get; set; }

        /// <summary>Kept for the callers; GDI+ clips to the image anyway.</summary>
        public bool ClippingEnabled { get; set; }

        public override void Render(Graphics g, Map map)
        {
            // Only this one Style is used here, whereas SharpMap's VectorLayer can also take a
            // Theme that picks a style for each feature.
            if (DataSource == null || Style == null || !Style.Enabled) return;
            // Without a transformation the view box is in the data's system and culls; with one, all is drawn.
            var box = CoordinateTransformation == null ? map.Envelope : null;
            var smoothing = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (var geometry in DataSource.GetGeometriesInView(box).ToList()) Draw(g, map, geometry);
            g.SmoothingMode = smoothing;
        }

        private PointF ToImage(Map map, Coordinate c)
        {
            double x = c.X, y = c.Y, z = double.IsNaN(c.Z) ? 0 : c.Z;
            if (CoordinateTransformation != null) CoordinateTransformation.MathTransform.Transform(ref x, ref y, ref z);
            return map.WorldToImage(new Coordinate(x, y));
        }

        private PointF[] ToImage(Map map, Coordinate[] coords)
        {
            var result = new PointF[coords.Length];
            for (int i = 0; i < coords.Length; i++) result[i] = ToImage(map, coords[i]);
            return result;
        }

        private void Draw(Graphics g, Map map, Geometry geometry)
        {
            if (geometry == null || geometry.IsEmpty) return;
            if (geometry is GeometryCollection)
            {
                for (int i = 0; i < geometry.NumGeometries; i++) Draw(g, map, geometry.GetGeometryN(i));
            }
            else if (geometry is Polygon)
            {
                var polygon = (Polygon)geometry;
                using (var path = new GraphicsPath(FillMode.Alternate))
                {
                    path.AddPolygon(ToImage(map, polygon.ExteriorRing.Coordinates));
                    foreach (var hole in polygon.InteriorRings) path.AddPolygon(ToImage(map, hole.Coordinates));
                    if (Style.Fill != null) g.FillPath(Style.Fill, path);
                    if (Style.EnableOutline && Style.Outline != null) g.DrawPath(Style.Outline, path);
                }
            }
            else if (geometry is LineString)
            {
                var points = ToImage(map, geometry.Coordinates);
                if (points.Length > 1 && Style.Line != null) g.DrawLines(Style.Line, points);
            }
            else if (geometry is NetTopologySuite.Geometries.Point)
            {
                var p = ToImage(map, geometry.Coordinate);
                if (Style.PointSymbolizer != null)
                {
                    Style.PointSymbolizer.Render(g, p);
                }
                else if (Style.Symbol != null)
                {
                    var state = g.Save();
                    g.TranslateTransform(p.X, p.Y);
                    g.RotateTransform(Style.SymbolRotation);
                    g.ScaleTransform(Style.SymbolScale, Style.SymbolScale);
                    g.DrawImage(Style.Symbol, -Style.Symbol.Width / 2f, -Style.Symbol.Height / 2f, Style.Symbol.Width, Style.Symbol.Height);
                    g.Restore(state);
                }
                else if (Style.Fill != null)
                {
                    g.FillEllipse(Style.Fill, p.X - 4, p.Y - 4, 8, 8);
                }
            }
        }

        public override void Dispose()
        {
            if (DataSource != null) DataSource.Dispose();
        }
    }
}
