// Stand-in for XNA Framework 3.1's Plane: real math (Normal . p + D = 0) (see README).
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d) { Normal = normal; D = d; }
        public Plane(float a, float b, float c, float d) { Normal = new Vector3(a, b, c); D = d; }
        public Plane(Vector4 value) { Normal = new Vector3(value.X, value.Y, value.Z); D = value.W; }

        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
            D = -Vector3.Dot(Normal, point1);
        }

        public void Normalize()
        {
            float len = Normal.Length();
            // A zero-length normal is left unchanged here, while XNA's Plane.Normalize divides by
            // that zero length.
            if (len > 0f) { Normal /= len; D /= len; }
        }

        public static Plane Normalize(Plane value) { value.Normalize(); return value; }

        public float DotCoordinate(Vector3 value) => Vector3.Dot(Normal, value) + D;
        public float Dot(Vector4 value) => Normal.X * value.X + Normal.Y * value.Y + Normal.Z * value.Z + D * value.W;

        public PlaneIntersectionType Intersects(BoundingBox box)
        {
            // the box corners nearest to and farthest along the normal
            Vector3 pos = new Vector3(Normal.X >= 0f ? box.Max.X : box.Min.X, Normal.Y >= 0f ? box.Max.Y : box.Min.Y, Normal.Z >= 0f ? box.Max.Z : box.Min.Z);
            Vector3 neg = new Vector3(Normal.X >= 0f ? box.Min.X : box.Max.X, Normal.Y >= 0f ? box.Min.Y : box.Max.Y, Normal.Z >= 0f ? box.Min.Z : box.Max.Z);
            if (DotCoordinate(neg) > 0f) return PlaneIntersectionType.Front;
            if (DotCoordinate(pos) < 0f) return PlaneIntersectionType.Back;
            return PlaneIntersectionType.Intersecting;
        }

        public PlaneIntersectionType Intersects(BoundingSphere sphere)
        {
            float dist = DotCoordinate(sphere.Center);
            if (dist > sphere.Radius) return PlaneIntersectionType.Front;
            if (dist < -sphere.Radius) return PlaneIntersectionType.Back;
            return PlaneIntersectionType.Intersecting;
        }

        public static bool operator ==(Plane a, Plane b) => a.Normal == b.Normal && a.D == b.D;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => Normal.GetHashCode() ^ D.GetHashCode();
        public override string ToString() => string.Format("{{Normal:{0} D:{1}}}", Normal, D);
    }
}
