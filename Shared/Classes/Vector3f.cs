using System;
using Shared.Interfaces;

namespace Shared.Classes
{
    /// <summary>
    /// A 3D point in single precision (e.g. a point of a point cloud).
    /// </summary>
    public class Vector3f : IVector3
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public Vector3f()
        {
        }

        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public SlimMath.Vector3 XNAVector
        {
            get { return new SlimMath.Vector3(X, Y, Z); }
        }

        /// <summary>Euclidean distance between two points.</summary>
        public static double Dist(Vector3f a, Vector3f b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
