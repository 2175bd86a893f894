// Stand-in for SharpMap.Styles.VectorStyle (not served): how a VectorLayer draws; see ../Map.cs.
using System;
using System.Drawing;
using SharpMap.Rendering.Symbolizer;

namespace SharpMap.Styles
{
    public class VectorStyle : IDisposable
    {
        public VectorStyle()
        {
            Line = new Pen(Color.Black, 1);
            Outline = new Pen(Color.Black, 1);
            Fill = new SolidBrush(Color.FromArgb(192, Color.Red));
            Enabled = true;
            SymbolScale = 1f;
        }

        public bool Enabled { get; set; }
        public Pen Line { get; set; }
        public Pen Outline { get; set; }
        public bool EnableOutline { get; set; }
        public Brush Fill { get; set; }

        /// <summary>The point symbol image (drawn centred, rotated by SymbolRotation degrees, scaled by SymbolScale).</summary>
        public Image Symbol { get; set; }
        public float SymbolRotation { get; set; }
        public float SymbolScale { get; set; }

        /// <summary>Draws points when set (before Symbol).</summary>
        public IPointSymbolizer PointSymbolizer { get; set; }

        public void Dispose()
        {
        }
    }
}
