// Stand-in for SlimMath's Vector4: real math (see README).
using System;
using System.Globalization;

namespace SlimMath
{
    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public static readonly Vector4 Zero = new Vector4(0f, 0f, 0f, 0f);
        public static readonly Vector4 One = new Vector4(1f, 1f, 1f, 1f);

        public Vector4(float value) { X = value; Y = value; Z = value; W = value; }
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Vector4(Vector3 value, float w) { X = value.X; Y = value.Y; Z = value.Z; W = w; }

        public float Length => (float)Math.Sqrt(LengthSquared);
        public float LengthSquared => X * X + Y * Y + Z * Z + W * W;

        public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static Vector4 operator *(Vector4 a, float s) => new Vector4(a.X * s, a.Y * s, a.Z * s, a.W * s);
        public static Vector4 operator /(Vector4 a, float s) => new Vector4(a.X / s, a.Y / s, a.Z / s, a.W / s);
        public static bool operator ==(Vector4 a, Vector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);

        /// <summary>Drops W (no division).</summary>
        public static explicit operator Vector3(Vector4 value) => new Vector3(value.X, value.Y, value.Z);

        public bool Equals(Vector4 other) => this == other;
        public override bool Equals(object obj) => obj is Vector4 v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919) ^ (W.GetHashCode() * 104729);
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2} W:{3}", X, Y, Z, W);
    }
}
