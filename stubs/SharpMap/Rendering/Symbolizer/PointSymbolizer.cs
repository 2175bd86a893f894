// Stand-in for SharpMap.Rendering.Symbolizer (not served): point symbols; see ../../Map.cs.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SharpMap.Rendering.Symbolizer
{
    public interface IPointSymbolizer
    {
        void Render(Graphics g, PointF location);
    }

    /// <summary>A path drawn with a pen and filled with a brush around the point.</summary>
    public class PathPointSymbolizer : IPointSymbolizer, IDisposable
    {
        private readonly GraphicsPath _path;
        private readonly Pen _pen;
        private readonly Brush _brush;

        private PathPointSymbolizer(GraphicsPath path, Pen pen, Brush brush)
        {
            _path = path;
            _pen = pen;
            _brush = brush;
        }

        public static PathPointSymbolizer CreateCircle(Pen pen, Brush brush, float size)
        {
            var path = new GraphicsPath();
            path.AddEllipse(-size / 2f, -size / 2f, size, size);
            return new PathPointSymbolizer(path, pen, brush);
        }

        /// <summary>
        /// The symbol is drawn exactly at the point; SharpMap's point symbolizers also apply their
        /// Offset, Rotation and Scale, which this stub lacks.
        /// </summary>
        public void Render(Graphics g, PointF location)
        {
            var state = g.Save();
            g.TranslateTransform(location.X, location.Y);
            if (_brush != null) g.FillPath(_brush, _path);
            if (_pen != null) g.DrawPath(_pen, _path);
            g.Restore(state);
        }

        public void Dispose()
        {
            _path.Dispose();
        }
    }

    /// <summary>An image drawn centred on the point.</summary>
    public class RasterPointSymbolizer : IPointSymbolizer, IDisposable
    {
        public Image Symbol { get; set; }

        public void Render(Graphics g, PointF location)
        {
            if (Symbol == null) return;
            g.DrawImage(Symbol, location.X - Symbol.Width / 2f, location.Y - Symbol.Height / 2f, Symbol.Width, Symbol.Height);
        }

        public void Dispose()
        {
            if (Symbol != null) Symbol.Dispose();
            Symbol = null;
        }
    }
}
