// Stand-in for XNA Framework 3.1's BoundingFrustum: real math (six planes of a view * projection
// matrix, normals pointing outwards) (see README).
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public class BoundingFrustum : IEquatable<BoundingFrustum>
    {
        private Matrix _matrix;
        private readonly Plane[] _planes = new Plane[6];

        public BoundingFrustum(Matrix value)
        {
            Matrix = value;
        }

        public Matrix Matrix
        {
            get => _matrix;
            set
            {
                _matrix = value;
                Matrix m = value;
                _planes[0] = Make(-m.M13, -m.M23, -m.M33, -m.M43);                                      // near
                _planes[1] = Make(m.M13 - m.M14, m.M23 - m.M24, m.M33 - m.M34, m.M43 - m.M44);          // far
                _planes[2] = Make(-m.M14 - m.M11, -m.M24 - m.M21, -m.M34 - m.M31, -m.M44 - m.M41);      // left
                _planes[3] = Make(m.M11 - m.M14, m.M21 - m.M24, m.M31 - m.M34, m.M41 - m.M44);          // right
                _planes[4] = Make(m.M12 - m.M14, m.M22 - m.M24, m.M32 - m.M34, m.M42 - m.M44);          // top
                _planes[5] = Make(-m.M14 - m.M12, -m.M24 - m.M22, -m.M34 - m.M32, -m.M44 - m.M42);      // bottom
            }
        }

        private static Plane Make(float a, float b, float c, float d)
        {
            Plane p = new Plane(a, b, c, d);
            p.Normalize();
            return p;
        }

        /// <summary>Near plane corners (top-left, top-right, bottom-right, bottom-left), then the far plane's.</summary>
        public Vector3[] GetCorners()
        {
            Matrix inv = Matrix.Invert(_matrix);
            Vector4[] ndc =
            {
                new Vector4(-1, 1, 0, 1), new Vector4(1, 1, 0, 1), new Vector4(1, -1, 0, 1), new Vector4(-1, -1, 0, 1),
                new Vector4(-1, 1, 1, 1), new Vector4(1, 1, 1, 1), new Vector4(1, -1, 1, 1), new Vector4(-1, -1, 1, 1)
            };
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                Vector4 v = Vector4.Transform(ndc[i], inv);
                corners[i] = new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
            }
            return corners;
        }

        public ContainmentType Contains(Vector3 point)
        {
            foreach (Plane p in _planes)
                if (p.DotCoordinate(point) > 1e-5f) return ContainmentType.Disjoint;
            return ContainmentType.Contains;
        }

        public ContainmentType Contains(BoundingBox box)
        {
            bool intersects = false;
            foreach (Plane p in _planes)
            {
                switch (p.Intersects(box))
                {
                    case PlaneIntersectionType.Front: return ContainmentType.Disjoint;
                    case PlaneIntersectionType.Intersecting: intersects = true; break;
                }
            }
            return intersects ? ContainmentType.Intersects : ContainmentType.Contains;
        }

        public ContainmentType Contains(BoundingSphere sphere)
        {
            bool intersects = false;
            foreach (Plane p in _planes)
            {
                switch (p.Intersects(sphere))
                {
                    case PlaneIntersectionType.Front: return ContainmentType.Disjoint;
                    case PlaneIntersectionType.Intersecting: intersects = true; break;
                }
            }
            return intersects ? ContainmentType.Intersects : ContainmentType.Contains;
        }

        public bool Intersects(BoundingBox box) => Contains(box) != ContainmentType.Disjoint;
        public bool Intersects(BoundingSphere sphere) => Contains(sphere) != ContainmentType.Disjoint;

        /// <summary>The distance along the ray to where it enters the frustum, or null.</summary>
        public float? Intersects(Ray ray)
        {
            float tMin = 0f, tMax = float.PositiveInfinity;
            foreach (Plane p in _planes)
            {
                float den = Vector3.Dot(p.Normal, ray.Direction);
                float dist = p.DotCoordinate(ray.Position);
                if (Math.Abs(den) < 1e-10f)
                {
                    if (dist > 0f) return null;
                    continue;
                }
                float t = -dist / den;
                if (den < 0f) tMin = Math.Max(tMin, t);
                else tMax = Math.Min(tMax, t);
                if (tMin > tMax) return null;
            }
            return tMin;
        }

        public bool Equals(BoundingFrustum other) => other != null && _matrix == other._matrix;
        public override bool Equals(object obj) => Equals(obj as BoundingFrustum);
        public override int GetHashCode() => _matrix.GetHashCode();
    }
}
