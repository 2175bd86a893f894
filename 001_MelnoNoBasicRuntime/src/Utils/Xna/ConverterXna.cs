namespace MelnoNo.BasicRuntime.Utils.Xna
{
    /// <summary>
    /// Conversion between XNA colours and System.Drawing colours, channel by channel with alpha.
    /// </summary>
    public static class ConverterXna
    {
        public static System.Drawing.Color XnaColorToDrawingColor(this Microsoft.Xna.Framework.Graphics.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static Microsoft.Xna.Framework.Graphics.Color DrawingColorToXnaColor(this System.Drawing.Color color)
        {
            return new Microsoft.Xna.Framework.Graphics.Color(color.R, color.G, color.B, color.A);
        }
    }
}
