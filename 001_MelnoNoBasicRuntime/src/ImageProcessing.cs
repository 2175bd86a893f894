using System.Drawing;
using System.Drawing.Drawing2D;

namespace MelnoNo.BasicRuntime
{
    /// <summary>
    /// Image operations on the CPU before images become textures.
    /// </summary>
    public static class ImageProcessing
    {
        /// <summary>A new bitmap of the given size with the image drawn scaled into it.</summary>
        public static Bitmap ResizeImage(Image image, int iWidth, int iHeight)
        {
            var result = new Bitmap(iWidth, iHeight);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, iWidth, iHeight);
            }
            return result;
        }
    }
}
