/*
 * Holds an RGB color as three bytes, built from bytes or from 0-to-1 floats, scaled by an
 * intensity in either operand order, and converted to a GDI+ color.
 */
using System.Drawing;

namespace MelnoNo.DesktopRuntime.Overlays.Import
{
	internal class ReaderColor
	{
		internal byte Red;

		internal byte Green;

		internal byte Blue;

		/// <summary>
		/// Each channel is multiplied and truncated, e.g. Red 201 times 0.5 gives 100.
		/// </summary>
		public static ReaderColor operator *(ReaderColor c, float intensity) => new ReaderColor(
		 (byte)(c.Red * intensity),
		 (byte)(c.Green * intensity),
		 (byte)(c.Blue * intensity));

		public static ReaderColor operator *(float intensity, ReaderColor c) => new ReaderColor(
		 (byte)(c.Red * intensity),
		 (byte)(c.Green * intensity),
		 (byte)(c.Blue * intensity));

		internal static ReaderColor White => new ReaderColor((byte)255, (byte)255, (byte)255);

		internal static ReaderColor Black => new ReaderColor((byte)0, (byte)0, (byte)0);

		internal ReaderColor(byte r, byte g, byte b)
		{
			Red = r;
			Green = g;
			Blue = b;
		}

		internal ReaderColor(byte[] rgb)
		 : this(rgb[0], rgb[1], rgb[2])
		{
		}

		/// <summary>
		/// Each float is scaled by 255 and truncated, so 0.5 gives 127.
		/// </summary>
		internal ReaderColor(float r, float g, float b)
		{
			Red = (byte)(r * 255f);
			Green = (byte)(g * 255f);
			Blue = (byte)(b * 255f);
		}

		internal ReaderColor(float[] rgb)
		 : this(rgb[0], rgb[1], rgb[2])
		{
		}

		internal Color ToGdiColor() => Color.FromArgb(Red, Green, Blue);
	}
}
