using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using XnaColor = Microsoft.Xna.Framework.Graphics.Color;

namespace Shared.Classes
{
    /// <summary>
    /// Conversions between values and the text forms the settings store: colours as "r g b"
    /// (scaled: 0..1, unscaled: 0..255, an alpha below opaque appended), coordinates as
    /// "x,y,z" and named link lists as "&lt;&lt;name;link&gt;&lt;name;link&gt;&gt;".
    /// </summary>
    public static class Converter
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string ColorToString(Color color)
        {
            string s = string.Format(Inv, "{0} {1} {2}", Round(color.R), Round(color.G), Round(color.B));
            return color.A == 255 ? s : s + " " + Round(color.A).ToString(Inv);
        }

        public static string ColorToString(XnaColor color)
        {
            return ColorToString(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        public static string ColorToStringUnscaled(Color color)
        {
            string s = string.Format(Inv, "{0} {1} {2}", color.R, color.G, color.B);
            return color.A == 255 ? s : s + " " + color.A.ToString(Inv);
        }

        /// <summary>Reads "r g b [a]" with components 0..1; a bad text gives black.</summary>
        public static Color StringToColor(string text)
        {
            float[] c = ParseFloats(text);
            if (c == null || (c.Length != 3 && c.Length != 4))
                return Color.Black;
            return Color.FromArgb(c.Length == 4 ? ToByte(c[3]) : 255, ToByte(c[0]), ToByte(c[1]), ToByte(c[2]));
        }

        /// <summary>Reads "r g b [a]" with components 0..255; a bad text gives black.</summary>
        public static Color StringToColorUnscaled(string text)
        {
            float[] c = ParseFloats(text);
            if (c == null || (c.Length != 3 && c.Length != 4))
                return Color.Black;
            return Color.FromArgb(c.Length == 4 ? Clamp(c[3]) : 255, Clamp(c[0]), Clamp(c[1]), Clamp(c[2]));
        }

        public static int EnumToInt(Type enumType, object value)
        {
            return Convert.ToInt32(Enum.ToObject(enumType, value), Inv);
        }

        public static T IntToEnum<T>(Type enumType, int value)
        {
            return (T)Enum.ToObject(enumType, value);
        }

        /// <summary>The number with all its digits (round-trip form), invariant culture.</summary>
        public static string ToExactString(double value)
        {
            return value.ToString("R", Inv);
        }

        public static float StringToFloat(string text)
        {
            return float.Parse(text.Trim(), NumberStyles.Float, Inv);
        }

        /// <summary>Numbers separated by ',', ';' or blanks; throws FormatException for a bad one.</summary>
        public static decimal[] StringToDecimals(string text)
        {
            decimal[] values;
            if (!Tools.GetDecimals(text, out values))
                throw new FormatException("Not a list of numbers: " + text);
            return values;
        }

        public static GeoVector3 StringToGeoVector(string text)
        {
            return new GeoVector3(text);
        }

        /// <summary>The view target stored as a geo point ("x,y,z").</summary>
        public static Location StringToTarget(Location start, string text)
        {
            return new Location(new GeoVector3(text));
        }

        /// <summary>
        /// The entries of a named link list: value1 the name, value2 the link. An entry "&lt;a;b&gt;"
        /// splits at its last ';' (else its first ','); an entry without separator is a link.
        /// </summary>
        public static List<Pair<string>> NamedLinksToList(string text)
        {
            List<Pair<string>> result = new List<Pair<string>>();
            if (string.IsNullOrEmpty(text))
                return result;
            foreach (Match m in Regex.Matches(text, "<([^<>]*)>"))
            {
                string entry = m.Groups[1].Value;
                int idx = entry.LastIndexOf(';');
                if (idx < 0)
                    idx = entry.IndexOf(',');
                if (idx < 0)
                    result.Add(new Pair<string>(string.Empty, entry.Trim()));
                else
                    result.Add(new Pair<string>(entry.Substring(0, idx).Trim(), entry.Substring(idx + 1).Trim()));
            }
            return result;
        }

        private static float[] ParseFloats(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            string[] parts = text.Split(new[] { ' ', ';', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            float[] result = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!float.TryParse(parts[i], NumberStyles.Float, Inv, out result[i]))
                    return null;
            return result;
        }

        private static string Round(byte b)
        {
            return Math.Round(b / 255d, 4).ToString(Inv);
        }

        private static int ToByte(float f)
        {
            return (int)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f);
        }

        private static int Clamp(float f)
        {
            return (int)Math.Round(Math.Max(0f, Math.Min(255f, f)));
        }
    }
}
