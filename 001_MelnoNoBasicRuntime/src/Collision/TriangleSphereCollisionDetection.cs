using SlimMath;

namespace MelnoNo.BasicRuntime.Collision
{
    public static class TriangleSphereCollisionDetection
    {
        /// <summary>
        /// True when the triangle touches the sphere: the point of the triangle closest to the
        /// sphere's centre lies within the radius (edges and corners included).
        /// </summary>
        internal static bool SphereTriangleCollision(ref BoundingSphere sphere, ref Triangle triangle)
        {
            Vector3 closest = ClosestPoint(sphere.Center, triangle.A, triangle.B, triangle.C);
            Vector3 d = closest - sphere.Center;
            return Vector3.Dot(d, d) <= sphere.Radius * sphere.Radius;
        }

        /// <summary>The point of triangle abc nearest to p, by the region of p against the corners and edges.</summary>
        private static Vector3 ClosestPoint(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f)
                return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
                return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
                return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
                return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
                return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }
}
