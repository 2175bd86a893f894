// Stand-in for XNA Framework 3.1's BoundingSphere: real math (see README).
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        public BoundingSphere Transform(Matrix matrix)
        {
            float sx = matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12 + matrix.M13 * matrix.M13;
            float sy = matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22 + matrix.M23 * matrix.M23;
            float sz = matrix.M31 * matrix.M31 + matrix.M32 * matrix.M32 + matrix.M33 * matrix.M33;
            float scale = (float)Math.Sqrt(Math.Max(sx, Math.Max(sy, sz)));
            return new BoundingSphere(Vector3.Transform(Center, matrix), Radius * scale);
        }

        public ContainmentType Contains(Vector3 point)
        {
            return Vector3.DistanceSquared(point, Center) <= Radius * Radius ? ContainmentType.Contains : ContainmentType.Disjoint;
        }

        public ContainmentType Contains(BoundingSphere sphere)
        {
            float dist = Vector3.Distance(Center, sphere.Center);
            if (dist > Radius + sphere.Radius) return ContainmentType.Disjoint;
            return dist + sphere.Radius <= Radius ? ContainmentType.Contains : ContainmentType.Intersects;
        }

        public ContainmentType Contains(BoundingBox box)
        {
            if (!box.Intersects(this)) return ContainmentType.Disjoint;
            foreach (Vector3 corner in box.GetCorners())
                if (Contains(corner) == ContainmentType.Disjoint) return ContainmentType.Intersects;
            return ContainmentType.Contains;
        }

        public bool Intersects(BoundingSphere sphere)
        {
            float r = Radius + sphere.Radius;
            return Vector3.DistanceSquared(Center, sphere.Center) <= r * r;
        }

        public bool Intersects(BoundingBox box) => box.Intersects(this);
        public float? Intersects(Ray ray) => ray.Intersects(this);
        public PlaneIntersectionType Intersects(Plane plane) => plane.Intersects(this);

        public static bool operator ==(BoundingSphere a, BoundingSphere b) => a.Center == b.Center && a.Radius == b.Radius;
        public static bool operator !=(BoundingSphere a, BoundingSphere b) => !(a == b);
        public bool Equals(BoundingSphere other) => this == other;
        public override bool Equals(object obj) => obj is BoundingSphere s && this == s;
        public override int GetHashCode() => Center.GetHashCode() ^ Radius.GetHashCode();
        public override string ToString() => string.Format("{{Center:{0} Radius:{1}}}", Center, Radius);
    }
}
