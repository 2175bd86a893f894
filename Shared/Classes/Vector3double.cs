using System;
using System.Globalization;
using Shared.Interfaces;

namespace Shared.Classes
{
    /// <summary>
    /// A 3D vector in double precision.
    /// </summary>
    [Serializable]
    public class Vector3double : IVector3double
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3double()
        {
        }

        public Vector3double(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3double(IVector3double v)
            : this(v.X, v.Y, v.Z)
        {
        }

        public bool IsZero()
        {
            return X == 0d && Y == 0d && Z == 0d;
        }

        public double Length()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public static Vector3double operator +(Vector3double a, Vector3double b)
        {
            return new Vector3double(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3double operator -(Vector3double a, Vector3double b)
        {
            return new Vector3double(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public override bool Equals(object obj)
        {
            IVector3double v = obj as IVector3double;
            return v != null && v.X == X && v.Y == Y && v.Z == Z;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (((X.GetHashCode() * 397) ^ Y.GetHashCode()) * 397) ^ Z.GetHashCode();
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
    }
}
