// Stand-in for SlimMath's Matrix: real math with Direct3D's conventions as SlimMath has them
// (row vectors, v' = v * M, translation in M41..M43) (see README).
using System;
using System.Globalization;

namespace SlimMath
{
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static readonly Matrix Identity = new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        public Matrix(float m11, float m12, float m13, float m14,
                      float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34,
                      float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x; m.M42 = y; m.M43 = z;
            return m;
        }
        public static Matrix Translation(Vector3 value) => Translation(value.X, value.Y, value.Z);

        public static Matrix Scaling(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M11 = x; m.M22 = y; m.M33 = z;
            return m;
        }
        public static void Scaling(float x, float y, float z, out Matrix result) { result = Scaling(x, y, z); }
        public static Matrix Scaling(float scale) => Scaling(scale, scale, scale);
        public static Matrix Scaling(Vector3 scale) => Scaling(scale.X, scale.Y, scale.Z);

        public static Matrix RotationX(float angle) => FromXna(Microsoft.Xna.Framework.Matrix.CreateRotationX(angle));
        public static Matrix RotationY(float angle) => FromXna(Microsoft.Xna.Framework.Matrix.CreateRotationY(angle));
        public static Matrix RotationZ(float angle) => FromXna(Microsoft.Xna.Framework.Matrix.CreateRotationZ(angle));

        /// <summary>Rotation about a unit axis.</summary>
        public static Matrix RotationAxis(Vector3 axis, float angle)
        {
            return FromXna(Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(axis.X, axis.Y, axis.Z), angle));
        }

        /// <summary>Roll about Z, then pitch about X, then yaw about Y.</summary>
        public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            return RotationZ(roll) * RotationX(pitch) * RotationY(yaw);
        }
        public static void RotationYawPitchRoll(float yaw, float pitch, float roll, out Matrix result) { result = RotationYawPitchRoll(yaw, pitch, roll); }

        /// <summary>The inverse, computed by the XNA stand-in's Matrix (same layout).</summary>
        public static Matrix Invert(Matrix m) => FromXna(Microsoft.Xna.Framework.Matrix.Invert(ToXna(m)));

        public void Invert() { this = Invert(this); }

        public static Matrix Multiply(Matrix left, Matrix right) => left * right;

        public static Matrix operator *(Matrix left, Matrix right) => FromXna(ToXna(left) * ToXna(right));

        private static Microsoft.Xna.Framework.Matrix ToXna(Matrix m)
        {
            return new Microsoft.Xna.Framework.Matrix(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                                                      m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
        }

        private static Matrix FromXna(Microsoft.Xna.Framework.Matrix m)
        {
            return new Matrix(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                              m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
        }

        public static bool operator ==(Matrix a, Matrix b) => ToXna(a) == ToXna(b);
        public static bool operator !=(Matrix a, Matrix b) => !(a == b);

        public bool Equals(Matrix other) => this == other;
        public override bool Equals(object obj) => obj is Matrix m && this == m;
        public override int GetHashCode() => ToXna(this).GetHashCode();

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "[M11:{0} M12:{1} M13:{2} M14:{3}] [M21:{4} M22:{5} M23:{6} M24:{7}] [M31:{8} M32:{9} M33:{10} M34:{11}] [M41:{12} M42:{13} M43:{14} M44:{15}]",
                M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }
    }
}
