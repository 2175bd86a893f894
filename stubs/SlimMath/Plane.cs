// Stand-in for SlimMath's Plane: Normal . p + D = 0 (see README).
using System;
using System.Globalization;

namespace SlimMath
{
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        public Vector3 Normal;
        public float D;

        public Plane(float a, float b, float c, float d) { Normal = new Vector3(a, b, c); D = d; }
        public Plane(Vector3 normal, float d) { Normal = normal; D = d; }

        public Plane(Vector3 point, Vector3 normal)
        {
            Normal = normal;
            D = -Vector3.Dot(normal, point);
        }

        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
            D = -Vector3.Dot(Normal, point1);
        }

        public void Normalize()
        {
            float len = Normal.Length;
            if (len > 1e-6f) { Normal /= len; D /= len; }
        }

        public bool Intersects(ref Ray ray, out float distance) => ray.Intersects(ref this, out distance);

        public static bool operator ==(Plane a, Plane b) => a.Normal == b.Normal && a.D == b.D;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => Normal.GetHashCode() ^ D.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "A:{0} B:{1} C:{2} D:{3}", Normal.X, Normal.Y, Normal.Z, D);
    }
}
