// Part of the SlimMath stand-in: its geometry hands on to the XNA stand-in's equal math (see README).
using X = Microsoft.Xna.Framework;

namespace SlimMath
{
    internal static class XnaConvert
    {
        public static X.Vector3 ToXna(this Vector3 v) => new X.Vector3(v.X, v.Y, v.Z);
        public static Vector3 ToSlim(this X.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public static X.Ray ToXna(this Ray r) => new X.Ray(r.Position.ToXna(), r.Direction.ToXna());
        public static X.Plane ToXna(this Plane p) => new X.Plane(p.Normal.ToXna(), p.D);
        public static X.BoundingBox ToXna(this BoundingBox b) => new X.BoundingBox(b.Minimum.ToXna(), b.Maximum.ToXna());
        public static X.BoundingSphere ToXna(this BoundingSphere s) => new X.BoundingSphere(s.Center.ToXna(), s.Radius);
        public static ContainmentType ToSlim(this X.ContainmentType c) => (ContainmentType)(int)c;
    }
}
