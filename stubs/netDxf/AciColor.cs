// Stand-in for netDxf.AciColor (not served): an AutoCAD colour index, with the true colour kept beside it
// (group code 420). See Vector3.cs.
using System;
using System.Drawing;

namespace netDxf
{
    public class AciColor
    {
        // ACI 1..9: red, yellow, green, cyan, blue, magenta, white/black, dark grey, light grey.
        private static readonly Color[] Standard =
        {
            Color.Black, Color.FromArgb(255, 0, 0), Color.FromArgb(255, 255, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 255, 255),
            Color.FromArgb(0, 0, 255), Color.FromArgb(255, 0, 255), Color.FromArgb(255, 255, 255), Color.FromArgb(128, 128, 128), Color.FromArgb(192, 192, 192)
        };

        public AciColor(short index)
        {
            Index = index;
            // Indices 10 to 255 fall back to grey in this stub, while netDxf takes each index's
            // colour from its full palette.
            var c = index > 0 && index < Standard.Length ? Standard[index] : Color.FromArgb(128, 128, 128);
            R = c.R;
            G = c.G;
            B = c.B;
        }

        public AciColor(Color color)
        {
            R = color.R;
            G = color.G;
            B = color.B;
            UseTrueColor = true;
            // The nearest of the standard indices stands for the colour where no true colour is read.
            int best = 7;
            double bestDistance = double.MaxValue;
            // The nearest colour is searched among indices 1 to 9 only, while netDxf searches its
            // whole palette.
            for (short i = 1; i < Standard.Length; i++)
            {
                double d = Math.Pow(Standard[i].R - R, 2) + Math.Pow(Standard[i].G - G, 2) + Math.Pow(Standard[i].B - B, 2);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = i;
                }
            }
            Index = (short)best;
        }

        public static AciColor ByLayer
        {
            get { return new AciColor((short)256); }
        }

        public short Index { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
        public bool UseTrueColor { get; private set; }

        public bool IsByLayer
        {
            get { return Index == 256; }
        }

        public bool IsByBlock
        {
            get { return Index == 0; }
        }

        public Color ToColor()
        {
            return Color.FromArgb(R, G, B);
        }

        internal int TrueColor
        {
            get { return (R << 16) | (G << 8) | B; }
        }

        internal static AciColor FromTrueColor(short index, int rgb)
        {
            var c = new AciColor(index);
            c.R = (byte)(rgb >> 16);
            c.G = (byte)(rgb >> 8);
            c.B = (byte)rgb;
            c.UseTrueColor = true;
            return c;
        }
    }
}
