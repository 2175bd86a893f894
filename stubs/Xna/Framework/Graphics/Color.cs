// Stand-in for XNA Framework 3.1's Color (in .Graphics, as in 3.1): a packed 0xAARRGGBB value (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private uint _packedValue;

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }

        public Color(byte r, byte g, byte b, byte a)
        {
            _packedValue = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public Color(float r, float g, float b, float a)
            : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }

        public Color(Vector3 vector) : this(vector.X, vector.Y, vector.Z, 1f) { }
        public Color(Vector4 vector) : this(vector.X, vector.Y, vector.Z, vector.W) { }
        public Color(Color rgb, byte a) : this(rgb.R, rgb.G, rgb.B, a) { }

        private static byte ToByte(float value)
        {
            if (value <= 0f) return 0;
            if (value >= 1f) return 255;
            return (byte)(value * 255f + 0.5f);
        }

        public byte A { get => (byte)(_packedValue >> 24); set => _packedValue = (_packedValue & 0x00FFFFFFu) | ((uint)value << 24); }
        public byte R { get => (byte)(_packedValue >> 16); set => _packedValue = (_packedValue & 0xFF00FFFFu) | ((uint)value << 16); }
        public byte G { get => (byte)(_packedValue >> 8); set => _packedValue = (_packedValue & 0xFFFF00FFu) | ((uint)value << 8); }
        public byte B { get => (byte)_packedValue; set => _packedValue = (_packedValue & 0xFFFFFF00u) | value; }

        public Vector3 ToVector3() => new Vector3(R / 255f, G / 255f, B / 255f);
        public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

        public static Color operator *(Color value, float scale)
        {
            return new Color(value.R / 255f * scale, value.G / 255f * scale, value.B / 255f * scale, value.A / 255f * scale);
        }

        public static bool operator ==(Color a, Color b) => a._packedValue == b._packedValue;
        public static bool operator !=(Color a, Color b) => a._packedValue != b._packedValue;
        public bool Equals(Color other) => _packedValue == other._packedValue;
        public override bool Equals(object obj) => obj is Color c && c._packedValue == _packedValue;
        public override int GetHashCode() => _packedValue.GetHashCode();
        public override string ToString() => string.Format("{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);

        private static Color Packed(uint argb) => new Color { _packedValue = argb };

        public static Color Black => Packed(0xFF000000);
        public static Color White => Packed(0xFFFFFFFF);
        public static Color Gray => Packed(0xFF808080);
        public static Color Red => Packed(0xFFFF0000);
        public static Color Green => Packed(0xFF008000);
        public static Color Blue => Packed(0xFF0000FF);
        public static Color Yellow => Packed(0xFFFFFF00);
        public static Color Orange => Packed(0xFFFFA500);
        public static Color OrangeRed => Packed(0xFFFF4500);
        public static Color Wheat => Packed(0xFFF5DEB3);
        public static Color LightYellow => Packed(0xFFFFFFE0);
        public static Color LightBlue => Packed(0xFFADD8E6);
    }
}
