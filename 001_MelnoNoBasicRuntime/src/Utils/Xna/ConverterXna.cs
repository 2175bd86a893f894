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

        /// <summary>
        /// Writes a colour as the settings keep it ("r g b [a]", components 0..1; the inverse of
        /// StringToXnaColor). Added by p002 for the desktop viewer's settings.
        /// </summary>
        public static string XnaColorToString(Microsoft.Xna.Framework.Graphics.Color color)
        {
            return Shared.Classes.Converter.ColorToString(XnaColorToDrawingColor(color));
        }

        /// <summary>
        /// Reads a colour of the settings ("r g b [a]", components 0..1); a text that holds no
        /// colour gives the colour of strFallback.
        /// </summary>
        public static Microsoft.Xna.Framework.Graphics.Color StringToXnaColor(string strColor, string strFallback)
        {
            decimal[] values = string.IsNullOrEmpty(strColor) ? null : Shared.Classes.Converter.StringToDecimals(strColor);
            string strText = values != null && (values.Length == 3 || values.Length == 4) ? strColor : strFallback;
            return DrawingColorToXnaColor(Shared.Classes.Converter.StringToColor(strText));
        }
    }
}
