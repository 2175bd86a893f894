/*
 * Draws text through GDI+ as a glyph outline path. One method strokes a single pen around the
 * path, and the other stacks translucent strokes of growing width for a soft halo. Both fill the
 * path in the inner color last, so the fill covers the inner half of every stroke. Each call sets
 * anti-aliasing on the passed Graphics and leaves it set.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MelnoNo.BasicRuntime.Text
{
	public static class DrawStringHelper
	{
		public static void DrawStringOutline(Graphics eGraphics, string szbuf, Font f, Color innerColor, Color outerColor, float x, float y)
		{
			eGraphics.SmoothingMode = SmoothingMode.AntiAlias;
			eGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			GraphicsPath path = null;
			Pen p = null;
			SolidBrush brush = null;
			try
			{
				StringFormat format = new StringFormat();
				path = new GraphicsPath();
				path.AddString(szbuf, f.FontFamily, (int) f.Style, f.Size, new PointF(x, y), format);
				// Stroke width is an eighth of the font size with a floor of 1, so size 24 gives a
				// width of 3.
				p = new Pen(outerColor, Math.Max(1, f.Size / 8f));
				p.LineJoin = LineJoin.Round;
				eGraphics.DrawPath(p, path);
				brush = new SolidBrush(innerColor);
				eGraphics.FillPath(brush, path);
			}
			finally
			{
				if (path != null)
					path.Dispose();
				if (p != null)
					p.Dispose();
				if (brush != null)
					brush.Dispose();
			}
		}

		public static void DrawStringGlow(Graphics eGraphics, string szbuf, Font f, Color innerColor, Color outerColor, float x, float y)
		{
			eGraphics.SmoothingMode = SmoothingMode.AntiAlias;
			eGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			GraphicsPath path = null;
			SolidBrush brush = null;
			try
			{
				StringFormat format = new StringFormat();
				path = new GraphicsPath();
				path.AddString(szbuf, f.FontFamily, (int) f.Style, f.Size, new PointF(x, y), format);
				// For size 12, iWidth is 4 and aStep is 64, so pens of width 1, 2 and 3 each draw
				// at alpha 64. Near the glyph edge they overlap and build opacity that fades
				// outward. With iWidth 1 the loop is skipped and only the fill is drawn.
				var iWidth = ((int) Math.Max(1, f.Size / 3f));
				int aStep = 256 / iWidth;
				for (int i = 1; i < iWidth; i++)
				{
					using (var p = new Pen(Color.FromArgb(aStep, outerColor.R, outerColor.G, outerColor.B), i))
					{
						p.LineJoin = LineJoin.Round;
						eGraphics.DrawPath(p, path);
					}
				}
				brush = new SolidBrush(innerColor);
				eGraphics.FillPath(brush, path);
			}
			finally
			{
				if (path != null)
					path.Dispose();
				if (brush != null)
					brush.Dispose();
			}
		}
	}
}
