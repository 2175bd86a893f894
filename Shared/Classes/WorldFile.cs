using System;
using System.Globalization;
using System.IO;
using Shared.Interfaces;

namespace Shared.Classes
{
    /// <summary>
    /// The world file beside a raster image (ESRI format: six lines, pixel width, two rotation
    /// terms, pixel height (negative), x and y of the upper left pixel's centre). Rotation is
    /// not used.
    /// </summary>
    public class WorldFile
    {
        public double PixelSizeX { get; private set; }
        public double RotationY { get; private set; }
        public double RotationX { get; private set; }
        public double PixelSizeY { get; private set; }
        public double UpperLeftX { get; private set; }
        public double UpperLeftY { get; private set; }

        public WorldFile(double pixelSizeX, double rotationY, double rotationX, double pixelSizeY, double upperLeftX, double upperLeftY)
        {
            PixelSizeX = pixelSizeX;
            RotationY = rotationY;
            RotationX = rotationX;
            PixelSizeY = pixelSizeY;
            UpperLeftX = upperLeftX;
            UpperLeftY = upperLeftY;
        }

        /// <summary>
        /// The world file of an image: image.pgw / image.pngw style (first and last letter of
        /// the extension plus "w", or the extension plus "w") or image.wld; null if there is none.
        /// </summary>
        public static WorldFile GetWorldFile(string strImageFile)
        {
            string ext = Path.GetExtension(strImageFile);
            string basePath = Path.Combine(Path.GetDirectoryName(strImageFile) ?? string.Empty, Path.GetFileNameWithoutExtension(strImageFile));
            string[] candidates =
            {
                ext.Length >= 3 ? basePath + "." + ext[1] + ext[ext.Length - 1] + "w" : null,
                basePath + ext + "w",
                basePath + ".wld",
            };
            foreach (string candidate in candidates)
            {
                if (candidate == null)
                    continue;
                foreach (string file in new[] { candidate, candidate.ToUpperInvariant(), candidate.ToLowerInvariant() })
                {
                    if (File.Exists(file))
                        return Read(file);
                }
            }
            return null;
        }

        public static WorldFile Read(string strWorldFile)
        {
            string[] lines = File.ReadAllLines(strWorldFile);
            double[] v = new double[6];
            int n = 0;
            foreach (string line in lines)
            {
                if (n == 6)
                    break;
                if (line.Trim().Length == 0)
                    continue;
                v[n++] = double.Parse(line.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (n < 6)
                throw new FormatException("A world file has six numbers: " + strWorldFile);
            return new WorldFile(v[0], v[1], v[2], v[3], v[4], v[5]);
        }

        /// <summary>The geo box covered by an image of the given size (height 0).</summary>
        public void GetBoundingBox(int width, int height, out IVertex min, out IVertex max)
        {
            double x0 = UpperLeftX - PixelSizeX / 2;
            double y0 = UpperLeftY - PixelSizeY / 2;
            double x1 = x0 + PixelSizeX * width;
            double y1 = y0 + PixelSizeY * height;
            min = new GeoVector3(Math.Min(x0, x1), Math.Min(y0, y1), 0d);
            max = new GeoVector3(Math.Max(x0, x1), Math.Max(y0, y1), 0d);
        }
    }
}
