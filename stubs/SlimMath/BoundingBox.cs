// Stand-in for SlimMath's BoundingBox: an axis-aligned box Minimum..Maximum, real math (see README).
using System;
using System.Globalization;
using System.Linq;

namespace SlimMath
{
    [Serializable]
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        public Vector3 Minimum;
        public Vector3 Maximum;

        public BoundingBox(Vector3 minimum, Vector3 maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>The eight corners: those of the near face (z = Maximum.Z), then those of the far face.</summary>
        public Vector3[] GetCorners() => this.ToXna().GetCorners().Select(c => c.ToSlim()).ToArray();

        public ContainmentType Contains(ref Vector3 point) => this.ToXna().Contains(point.ToXna()).ToSlim();
        public ContainmentType Contains(ref BoundingBox box) => this.ToXna().Contains(box.ToXna()).ToSlim();

        public bool Intersects(ref Ray ray) => ray.Intersects(ref this);
        public bool Intersects(ref Ray ray, out float distance) => ray.Intersects(ref this, out distance);

        public static bool operator ==(BoundingBox a, BoundingBox b) => a.Minimum == b.Minimum && a.Maximum == b.Maximum;
        public static bool operator !=(BoundingBox a, BoundingBox b) => !(a == b);
        public bool Equals(BoundingBox other) => this == other;
        public override bool Equals(object obj) => obj is BoundingBox b && this == b;
        public override int GetHashCode() => Minimum.GetHashCode() ^ Maximum.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "Minimum:{0} Maximum:{1}", Minimum, Maximum);
    }
}
