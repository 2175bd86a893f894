// Stand-in for SlimMath's Ray: real math; Intersects gives the distance along Direction (0 when the
// ray starts inside) and false for a miss (see README).
using System;
using System.Globalization;

namespace SlimMath
{
    [Serializable]
    public struct Ray : IEquatable<Ray>
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        private static bool Hit(float? distance, out float result)
        {
            result = distance ?? 0f;
            return distance.HasValue;
        }

        public bool Intersects(ref BoundingBox box) => Intersects(ref box, out float _);
        public bool Intersects(ref BoundingBox box, out float distance) => Hit(this.ToXna().Intersects(box.ToXna()), out distance);

        public bool Intersects(ref BoundingSphere sphere) => Intersects(ref sphere, out float _);
        public bool Intersects(ref BoundingSphere sphere, out float distance) => Hit(this.ToXna().Intersects(sphere.ToXna()), out distance);

        public bool Intersects(ref Plane plane) => Intersects(ref plane, out float _);
        public bool Intersects(ref Plane plane, out float distance) => Hit(this.ToXna().Intersects(plane.ToXna()), out distance);

        public static bool operator ==(Ray a, Ray b) => a.Position == b.Position && a.Direction == b.Direction;
        public static bool operator !=(Ray a, Ray b) => !(a == b);
        public bool Equals(Ray other) => this == other;
        public override bool Equals(object obj) => obj is Ray r && this == r;
        public override int GetHashCode() => Position.GetHashCode() ^ Direction.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "Position:{0} Direction:{1}", Position, Direction);
    }
}
