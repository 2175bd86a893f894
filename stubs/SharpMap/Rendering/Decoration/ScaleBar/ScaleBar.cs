// Stand-in for SharpMap.Rendering.Decoration.ScaleBar.ScaleBar (not served): a bar of a round length in map
// units (metres) at the lower left; see ../../../Map.cs.
using System;
using System.Drawing;

namespace SharpMap.Rendering.Decoration.ScaleBar
{
    public class ScaleBar : IMapDecoration
    {
        public void Render(Graphics g, Map map)
        {
            double maxLength = map.PixelSize * map.Size.Width / 4;
            if (maxLength <= 0) return;
            double unit = Math.Pow(10, Math.Floor(Math.Log10(maxLength)));
            double length = unit;
            foreach (var f in new[] { 5.0, 2.0, 1.0 })
            {
                if (unit * f <= maxLength)
                {
                    length = unit * f;
                    break;
                }
            }
            float pixels = (float)(length / map.PixelSize);
            // Position, colours, font and units are fixed here, whereas SharpMap's ScaleBar
            // exposes them as properties and supports other map units.
            float x = 10, y = map.Size.Height - 20;
            using (var pen = new Pen(Color.Black, 2))
            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
            {
                g.DrawLine(pen, x, y, x + pixels, y);
                g.DrawLine(pen, x, y - 4, x, y + 4);
                g.DrawLine(pen, x + pixels, y - 4, x + pixels, y + 4);
                string text = length >= 1000 ? (length / 1000) + " km" : length + " m";
                g.DrawString(text, font, Brushes.Black, x, y - 16);
            }
        }
    }
}
