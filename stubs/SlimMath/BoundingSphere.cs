// Stand-in for SlimMath's BoundingSphere: real math (see README).
using System;
using System.Globalization;

namespace SlimMath
{
    [Serializable]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }


        public bool Intersects(ref Ray ray) => ray.Intersects(ref this);
        public bool Intersects(ref Ray ray, out float distance) => ray.Intersects(ref this, out distance);

        public static bool operator ==(BoundingSphere a, BoundingSphere b) => a.Center == b.Center && a.Radius == b.Radius;
        public static bool operator !=(BoundingSphere a, BoundingSphere b) => !(a == b);
        public bool Equals(BoundingSphere other) => this == other;
        public override bool Equals(object obj) => obj is BoundingSphere s && this == s;
        public override int GetHashCode() => Center.GetHashCode() ^ Radius.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "Center:{0} Radius:{1}", Center, Radius);
    }
}
