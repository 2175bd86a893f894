using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using Shared.Interfaces;

namespace Shared.Classes
{
    /// <summary>
    /// Small helpers shared by all parts.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// A set of flags of the enum T: flags are added, removed and tested one by one.
        /// </summary>
        public class Enum<T> where T : struct
        {
            private long _value;

            public Enum()
            {
            }

            public Enum(T value)
            {
                _value = Convert.ToInt64(value);
            }

            public Enum(Enum<T> other)
            {
                _value = other == null ? 0 : other._value;
            }

            /// <summary>The flags as the enum value.</summary>
            public T E
            {
                get { return (T)System.Enum.ToObject(typeof(T), _value); }
                set { _value = Convert.ToInt64(value); }
            }

            public void Add(T flags)
            {
                _value |= Convert.ToInt64(flags);
            }

            public void Remove(T flags)
            {
                _value &= ~Convert.ToInt64(flags);
            }

            /// <summary>Whether all the given flags are set (0 is set only when no flag is).</summary>
            public bool IsTypeSet(T flags)
            {
                long f = Convert.ToInt64(flags);
                return f == 0 ? _value == 0 : (_value & f) == f;
            }

            public static implicit operator T(Enum<T> e)
            {
                return e == null ? default(T) : e.E;
            }

            /// <summary>"name = value" of each value of T, one a line, to show which values are valid.</summary>
            public static string GetValidValuesAndNamesDescription()
            {
                StringBuilder sb = new StringBuilder();
                foreach (object v in System.Enum.GetValues(typeof(T)))
                    sb.AppendLine(System.Enum.GetName(typeof(T), v) + " = " + Convert.ToInt64(v));
                return sb.ToString();
            }

            public override bool Equals(object obj)
            {
                Enum<T> other = obj as Enum<T>;
                return other != null && other._value == _value;
            }

            public override int GetHashCode()
            {
                return _value.GetHashCode();
            }

            public override string ToString()
            {
                return E.ToString();
            }
        }
            #region Files and directories

        /// <summary>Deletes a directory; errors are swallowed unless bThrow. With bRetry a failed delete is tried again after a short wait.</summary>
        public static bool SaveDeleteDirectory(string strPath, bool bRecursive = true, bool bThrow = false, bool bRetry = false)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    if (Directory.Exists(strPath))
                        Directory.Delete(strPath, bRecursive);
                    return true;
                }
                catch (Exception)
                {
                    if (bRetry && i < 3)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    if (bThrow)
                        throw;
                    return false;
                }
            }
        }

        public static bool SaveDeleteFile(string strFile)
        {
            try
            {
                if (File.Exists(strFile))
                    File.Delete(strFile);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Moves a file; an existing target is replaced when bOverwrite. Errors are swallowed unless bThrow.</summary>
        public static bool SaveMoveFile(string strSource, string strTarget, bool bOverwrite, bool bThrow)
        {
            try
            {
                if (File.Exists(strTarget))
                {
                    if (!bOverwrite)
                        return false;
                    File.Delete(strTarget);
                }
                File.Move(strSource, strTarget);
                return true;
            }
            catch (Exception)
            {
                if (bThrow)
                    throw;
                return false;
            }
        }

        /// <summary>
        /// Moves a directory with its content; the target is merged into (files replaced when
        /// bOverwrite). Works across drives, where Directory.Move does not.
        /// </summary>
        public static void MoveDirectory(string strSource, string strTarget, bool bOverwrite = false)
        {
            if (!Directory.Exists(strSource))
                throw new DirectoryNotFoundException(strSource);
            if (!Directory.Exists(strTarget))
            {
                try
                {
                    Directory.Move(strSource, strTarget);
                    return;
                }
                catch (IOException)
                {
                    // other volume: copy below
                }
            }
            Directory.CreateDirectory(strTarget);
            foreach (string file in Directory.GetFiles(strSource))
            {
                string target = Path.Combine(strTarget, Path.GetFileName(file));
                if (File.Exists(target))
                {
                    if (!bOverwrite)
                        continue;
                    File.Delete(target);
                }
                File.Move(file, target);
            }
            foreach (string dir in Directory.GetDirectories(strSource))
                MoveDirectory(dir, Path.Combine(strTarget, Path.GetFileName(dir)), bOverwrite);
            Directory.Delete(strSource, true);
        }

        /// <summary>Like <see cref="MoveDirectory"/>, but returns false instead of throwing.</summary>
        public static bool SaveMoveDirectory(string strSource, string strTarget, bool bOverwrite)
        {
            try
            {
                MoveDirectory(strSource, strTarget, bOverwrite);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Whether the file can be opened for reading and writing (created if missing); with bThrow the error is passed on.</summary>
        public static bool TestFileAccess(string strFile, bool bThrow)
        {
            try
            {
                string dir = Path.GetDirectoryName(strFile);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                using (new FileStream(strFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                }
                return true;
            }
            catch (Exception)
            {
                if (bThrow)
                    throw;
                return false;
            }
        }

        public static void CopyStream(this Stream input, Stream output, int bufferSize = 81920)
        {
            byte[] buffer = new byte[bufferSize];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                output.Write(buffer, 0, read);
        }

        public static void CopyStream(byte[] input, Stream output)
        {
            output.Write(input, 0, input.Length);
        }

        /// <summary>A file name with every extension removed ("a.b.c" gives "a").</summary>
        public static string GetFileNameWithoutAnyExtension(string strFile)
        {
            string name = Path.GetFileName(strFile);
            int idx = name.IndexOf('.');
            return idx < 0 ? name : name.Substring(0, idx);
        }

        /// <summary>The name with every character that a file name may not hold replaced.</summary>
        public static string MakeValidFilename(string strName, char replacement)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            StringBuilder sb = new StringBuilder(strName.Length);
            foreach (char c in strName)
                sb.Append(invalid.Contains(c) ? replacement : c);
            return sb.ToString();
        }

        /// <summary>The cache sub folder (with separator) that holds semantic files of the type.</summary>
        public static string GetSemanticSubFilePath(SemanticType type)
        {
            return "semantic_" + type + Path.DirectorySeparatorChar;
        }

        #endregion

        #region Hashes and hex

        /// <summary>MD5 hashes as lower-case hex text.</summary>
        public static class MD5Hash
        {
            public static string ComputeHash(byte[] data)
            {
                using (MD5 md5 = MD5.Create())
                    return ByteArrayToHEXString(md5.ComputeHash(data)).ToLowerInvariant();
            }

            public static string ComputeHash(Stream stream)
            {
                using (MD5 md5 = MD5.Create())
                    return ByteArrayToHEXString(md5.ComputeHash(stream)).ToLowerInvariant();
            }
        }

        /// <summary>MD5 of the text (UTF-8) as lower-case hex: the key of a file known by its name
        /// before it is downloaded (an extra such as "extras/compass.png", a "basic.ccq").</summary>
        public static string GetMD5HashAsString(string str)
        {
            using (Stream s = new MemoryStream(Encoding.UTF8.GetBytes(str)))
                return MD5Hash.ComputeHash(s);
        }

        public static string GetMD5HashAsString(this Stream stream)
        {
            return MD5Hash.ComputeHash(stream);
        }

        public static string ByteArrayToHEXString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        public static byte[] HEXStringToByteArray(string hex)
        {
            if (hex.Length % 2 != 0)
                throw new FormatException("Hex text of odd length");
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return result;
        }

        #endregion

        #region Text and numbers


        /// <summary>
        /// Reads the list of numbers in a text: numbers (invariant culture, e.g. "-100",
        /// "148614.800", ".5") separated by ',', ';' or blanks, up to the first other character after
        /// the list ("10,20&amp;target=1" gives 10 and 20). With bSkipLeadingText, text before the
        /// first number is passed over ("route12" gives 12); without it the text must start with a
        /// number. values is never null; false when no number is found.
        /// </summary>
        public static bool GetDecimals(string text, out decimal[] values, bool bSkipLeadingText = true)
        {
            List<decimal> result = new List<decimal>();
            int n = text == null ? 0 : text.Length;
            int i = 0;
            while (i < n && char.IsWhiteSpace(text[i]))
                i++;
            if (bSkipLeadingText)
            {
                while (i < n && !StartsNumber(text, i))
                    i++;
            }
            while (i < n && StartsNumber(text, i))
            {
                int start = i;
                if (text[i] == '-' || text[i] == '+')
                    i++;
                while (i < n && char.IsDigit(text[i]))
                    i++;
                if (i + 1 < n && text[i] == '.' && char.IsDigit(text[i + 1]))
                {
                    i++;
                    while (i < n && char.IsDigit(text[i]))
                        i++;
                }
                result.Add(decimal.Parse(text.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture));
                int afterNumber = i;
                while (i < n && (text[i] == ',' || text[i] == ';' || char.IsWhiteSpace(text[i])))
                    i++;
                if (i == afterNumber)
                    break;
            }
            values = result.ToArray();
            return values.Length > 0;
        }

        private static bool StartsNumber(string text, int i)
        {
            char c = text[i];
            if (char.IsDigit(c))
                return true;
            bool next = i + 1 < text.Length && char.IsDigit(text[i + 1]);
            if (c == '.')
                return next;
            if (c == '-' || c == '+')
                return next || (i + 2 < text.Length && text[i + 1] == '.' && char.IsDigit(text[i + 2]));
            return false;
        }

        /// <summary>Reads three floats as <see cref="GetDecimals"/> does.</summary>
        public static bool GetFloats(string text, out float x, out float y, out float z)
        {
            x = y = z = 0f;
            decimal[] values;
            if (!GetDecimals(text, out values) || values.Length != 3)
                return false;
            x = (float)values[0];
            y = (float)values[1];
            z = (float)values[2];
            return true;
        }

        public static string encodeURIComponent(string text)
        {
            return Uri.EscapeDataString(text ?? string.Empty);
        }

        public static string decodeURIComponent(string text)
        {
            return Uri.UnescapeDataString((text ?? string.Empty).Replace('+', ' '));
        }

        /// <summary>The text inside a CDATA section, or the text itself.</summary>
        public static string RemoveCdata(string text)
        {
            if (text == null)
                return null;
            string t = text.Trim();
            if (t.StartsWith("<![CDATA[", StringComparison.Ordinal) && t.EndsWith("]]>", StringComparison.Ordinal))
                return t.Substring(9, t.Length - 12);
            return text;
        }

        /// <summary>Shuffles the list in place, repeatably for a seed.</summary>
        public static void Shuffle<T>(IList<T> list, int seed)
        {
            Random rnd = new Random(seed);
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rnd.Next(i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        #endregion

        #region Dates

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Seconds since 1970-01-01 (the date taken as it is, without time zone shift).</summary>
        public static int UnixTimeFromDateTime(DateTime date)
        {
            return (int)(new DateTime(date.Ticks, DateTimeKind.Utc) - UnixEpoch).TotalSeconds;
        }

        public static DateTime DateTimeFromUnixTime(long seconds)
        {
            return new DateTime(UnixEpoch.AddSeconds(seconds).Ticks, DateTimeKind.Unspecified);
        }

        /// <summary>Reads a date in the current culture (bCurrentCultureFirst) or in invariant/ISO form.</summary>
        public static bool TryDateTimeFromString(string text, out DateTime date, bool bCurrentCultureFirst)
        {
            date = DateTime.MinValue;
            if (string.IsNullOrEmpty(text))
                return false;
            if (bCurrentCultureFirst && DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                return true;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return true;
            return !bCurrentCultureFirst && DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
        }

        public static DateTime DateTimeFromString(string text, bool bCurrentCultureFirst)
        {
            DateTime date;
            if (!TryDateTimeFromString(text, out date, bCurrentCultureFirst))
                throw new FormatException("Not a date: " + text);
            return date;
        }

        /// <summary>
        /// The time of an internet time server (NTP, pool.ntp.org), or DateTime.MinValue when none
        /// answers within two seconds.
        /// </summary>
        public static DateTime GetInternetTime()
        {
            try
            {
                byte[] data = new byte[48];
                data[0] = 0x1B;
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.ReceiveTimeout = 2000;
                    socket.SendTimeout = 2000;
                    socket.Connect(new IPEndPoint(Dns.GetHostAddresses("pool.ntp.org").First(a => a.AddressFamily == AddressFamily.InterNetwork), 123));
                    socket.Send(data);
                    socket.Receive(data);
                }
                ulong intPart = ((ulong)data[40] << 24) | ((ulong)data[41] << 16) | ((ulong)data[42] << 8) | data[43];
                ulong fractPart = ((ulong)data[44] << 24) | ((ulong)data[45] << 16) | ((ulong)data[46] << 8) | data[47];
                ulong ms = intPart * 1000 + fractPart * 1000 / 0x100000000UL;
                return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms).ToLocalTime();
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        #endregion

        #region Colors

        /// <summary>The colour with its lightness multiplied by the factor.</summary>
        public static Color ColorMultiplyLuminance(this Color color, float factor)
        {
            double h, s, l;
            RGB2HSL(color, out h, out s, out l);
            l = Math.Max(0d, Math.Min(1d, l * factor));
            return HSL2RGB(h, s, l, color.A);
        }

        /// <summary>The colour on the opposite side of the colour wheel.</summary>
        public static Color ColorComplementaryColor(Color color)
        {
            double h, s, l;
            RGB2HSL(color, out h, out s, out l);
            return HSL2RGB((h + 0.5) % 1.0, s, l, color.A);
        }

        /// <summary>Black or white, whichever reads better on the background.</summary>
        public static Color GetContrastTextColorFromBackColor(this Color back)
        {
            return RGB2_L(back.R / 255d, back.G / 255d, back.B / 255d) > 0.5 ? Color.Black : Color.White;
        }

        /// <summary>A well visible colour, the same for the same seed and index.</summary>
        public static Color GetRandomColor(int seed, int index)
        {
            Random rnd = new Random(unchecked(seed * 31 + index));
            double hue = (index * 0.618033988749895 + rnd.NextDouble() * 0.1) % 1.0;
            return HSL2RGB(hue, 0.6 + rnd.NextDouble() * 0.4, 0.4 + rnd.NextDouble() * 0.2);
        }

        /// <summary>Relative luminance of an RGB colour (components 0..1).</summary>
        public static double RGB2_L(double r, double g, double b)
        {
            return 0.2126 * r + 0.7152 * g + 0.0722 * b;
        }

        /// <summary>Hue, saturation and lightness (each 0..1) of a colour.</summary>
        public static void RGB2HSL(Color color, out double h, out double s, out double l)
        {
            double r = color.R / 255d, g = color.G / 255d, b = color.B / 255d;
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            l = (max + min) / 2;
            if (max == min)
            {
                h = s = 0;
                return;
            }
            double d = max - min;
            s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
            if (max == r)
                h = (g - b) / d + (g < b ? 6 : 0);
            else if (max == g)
                h = (b - r) / d + 2;
            else
                h = (r - g) / d + 4;
            h /= 6;
        }

        /// <summary>The colour of hue, saturation and lightness (each 0..1).</summary>
        public static Color HSL2RGB(double h, double s, double l, int alpha = 255)
        {
            double r, g, b;
            if (s == 0)
            {
                r = g = b = l;
            }
            else
            {
                double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
                double p = 2 * l - q;
                r = HueToRgb(p, q, h + 1d / 3);
                g = HueToRgb(p, q, h);
                b = HueToRgb(p, q, h - 1d / 3);
            }
            return Color.FromArgb(alpha, ToByte(r), ToByte(g), ToByte(b));
        }

        private static double HueToRgb(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1d / 6) return p + (q - p) * 6 * t;
            if (t < 1d / 2) return q;
            if (t < 2d / 3) return p + (q - p) * (2d / 3 - t) * 6;
            return p;
        }

        private static int ToByte(double v)
        {
            return (int)Math.Round(Math.Max(0d, Math.Min(1d, v)) * 255d);
        }

        #endregion

        #region Images, geometry, controls

        /// <summary>
        /// Size of an image file, whether it has an alpha channel and whether some pixel is not
        /// opaque; false if the file cannot be read as an image.
        /// </summary>
        public static bool GetImageAlphaInformation(string strFile, out int width, out int height, out bool hasAlpha, out bool alphaUsedForTransparency)
        {
            width = height = 0;
            hasAlpha = alphaUsedForTransparency = false;
            try
            {
                using (Bitmap bmp = new Bitmap(strFile))
                {
                    width = bmp.Width;
                    height = bmp.Height;
                    hasAlpha = Image.IsAlphaPixelFormat(bmp.PixelFormat);
                    if (hasAlpha)
                    {
                        for (int y = 0; y < height && !alphaUsedForTransparency; y++)
                            for (int x = 0; x < width; x++)
                                if (bmp.GetPixel(x, y).A < 255)
                                {
                                    alphaUsedForTransparency = true;
                                    break;
                                }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Widens the box min/max so that it holds the point.</summary>
        public static void UpdateBoundingBoxSize(IVertex min, IVertex max, decimal x, decimal y, decimal z)
        {
            if (x < min.X) min.X = x;
            if (y < min.Y) min.Y = y;
            if (z < min.Z) min.Z = z;
            if (x > max.X) max.X = x;
            if (y > max.Y) max.Y = y;
            if (z > max.Z) max.Z = z;
        }

        /// <summary>Area of the triangle (half the length of the cross product of two edges).</summary>
        public static decimal GetTriangleArea(IVertex a, IVertex b, IVertex c)
        {
            GeoVector3 ab = new GeoVector3(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
            GeoVector3 ac = new GeoVector3(c.X - a.X, c.Y - a.Y, c.Z - a.Z);
            return GeoVector3.Length(GeoVector3.Cross(ab, ac)) / 2m;
        }

        public static decimal GetTriangleArea(SlimMath.Vector3 a, SlimMath.Vector3 b, SlimMath.Vector3 c)
        {
            return GetTriangleArea(new GeoVector3(a.X, a.Y, a.Z), new GeoVector3(b.X, b.Y, b.Z), new GeoVector3(c.X, c.Y, c.Z));
        }

        /// <summary>Whether the control is shown in a forms designer.</summary>
        public static bool IsDesignMode(Control control)
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return true;
            for (Control c = control; c != null; c = c.Parent)
            {
                if (c.Site != null && c.Site.DesignMode)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
