// Stand-in for XNA Framework 3.1's Ray: real math (distances along Direction, null for a miss) (see README).
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Ray : IEquatable<Ray>
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }

        /// <summary>Slab test: the distance to the box entry (0 when starting inside), or null.</summary>
        public float? Intersects(BoundingBox box)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            if (!Slab(Position.X, Direction.X, box.Min.X, box.Max.X, ref tMin, ref tMax)) return null;
            if (!Slab(Position.Y, Direction.Y, box.Min.Y, box.Max.Y, ref tMin, ref tMax)) return null;
            if (!Slab(Position.Z, Direction.Z, box.Min.Z, box.Max.Z, ref tMin, ref tMax)) return null;
            if (tMax < 0f) return null;
            return tMin > 0f ? tMin : 0f;
        }

        private static bool Slab(float origin, float dir, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(dir) < 1e-10f) return origin >= min && origin <= max;
            float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
            if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
            if (t1 > tMin) tMin = t1;
            if (t2 < tMax) tMax = t2;
            return tMin <= tMax;
        }

        public float? Intersects(BoundingSphere sphere)
        {
            Vector3 diff = sphere.Center - Position;
            float distSq = diff.LengthSquared(), rSq = sphere.Radius * sphere.Radius;
            if (distSq <= rSq) return 0f;
            float dirLenSq = Direction.LengthSquared();
            float b = Vector3.Dot(diff, Direction) / dirLenSq;
            if (b < 0f) return null;
            float closestSq = distSq - b * b * dirLenSq;
            if (closestSq > rSq) return null;
            // For a non-unit Direction this gives the distance in multiples of Direction; XNA's
            // sphere test assumes a unit Direction and gives other values.
            return b - (float)Math.Sqrt((rSq - closestSq) / dirLenSq);
        }

        public float? Intersects(Plane plane)
        {
            float den = Vector3.Dot(plane.Normal, Direction);
            // XNA treats a |den| below 1e-5 as parallel and turns a t just below zero (above
            // -1e-5) into 0; here only |den| below 1e-10 counts as parallel and any negative t
            // gives null.
            if (Math.Abs(den) < 1e-10f) return null;
            float t = -(Vector3.Dot(plane.Normal, Position) + plane.D) / den;
            if (t < 0f) return null;
            return t;
        }

        public float? Intersects(BoundingFrustum frustum) => frustum.Intersects(this);

        public static bool operator ==(Ray a, Ray b) => a.Position == b.Position && a.Direction == b.Direction;
        public static bool operator !=(Ray a, Ray b) => !(a == b);
        public bool Equals(Ray other) => this == other;
        public override bool Equals(object obj) => obj is Ray r && this == r;
        public override int GetHashCode() => Position.GetHashCode() ^ Direction.GetHashCode();
        public override string ToString() => string.Format("{{Position:{0} Direction:{1}}}", Position, Direction);
    }
}
