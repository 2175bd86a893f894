/*
 * Holds a triangle as three SlimMath vectors and provides its axis-aligned bounds, a ray hit test
 * and an in-place transform. Collision finds where the ray meets the triangle's plane, then solves
 * for that point's weights along two edges from P1 to decide whether it is inside.
 */
using MelnoNo.BasicRuntime.Utils;
using SlimMath;

namespace MelnoNo.BasicRuntime.Geometry
{
    internal struct Triangle
    {
        internal Vector3 P1, P2, P3;

        /// <summary>
        /// Each component is the largest of that component over the three vertices, so the result
        /// is a bounding-box corner, not necessarily a vertex.
        /// </summary>
        internal Vector3 Max
        {
            get
            {
                Vector3 tmp = new Vector3();

                tmp.X = P1.X;
                if (tmp.X < P2.X)
                {
                    tmp.X = P2.X;
                }
                if (tmp.X < P3.X)
                {
                    tmp.X = P3.X;
                }

                tmp.Y = P1.Y;
                if (tmp.Y < P2.Y)
                {
                    tmp.Y = P2.Y;
                }
                if (tmp.Y < P3.Y)
                {
                    tmp.Y = P3.Y;
                }

                tmp.Z = P1.Z;
                if (tmp.Z < P2.Z)
                {
                    tmp.Z = P2.Z;
                }
                if (tmp.Z < P3.Z)
                {
                    tmp.Z = P3.Z;
                }

                return tmp;
            }
        }

        internal Vector3 Min
        {
            get
            {
                Vector3 tmp = new Vector3();

                tmp.X = P1.X;
                if (tmp.X > P2.X)
                {
                    tmp.X = P2.X;
                }
                if (tmp.X > P3.X)
                {
                    tmp.X = P3.X;
                }

                tmp.Y = P1.Y;
                if (tmp.Y > P2.Y)
                {
                    tmp.Y = P2.Y;
                }
                if (tmp.Y > P3.Y)
                {
                    tmp.Y = P3.Y;
                }

                tmp.Z = P1.Z;
                if (tmp.Z > P2.Z)
                {
                    tmp.Z = P2.Z;
                }
                if (tmp.Z > P3.Z)
                {
                    tmp.Z = P3.Z;
                }

                return tmp;
            }
        }
        public Triangle(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            this.P1 = p1;
            this.P2 = p2;
            this.P3 = p3;
        }
        /// <summary>
        /// outInfo is assigned on every path, but Distance is set only on a hit, in units of the
        /// ray's direction length.
        /// </summary>
        internal bool Collision(Ray ray, out MelnoNo.BasicRuntime.Collision.IntersectInformation outInfo)
        {
            outInfo = new MelnoNo.BasicRuntime.Collision.IntersectInformation();
            Plane plangeOrientation = new Plane(P1, P2, P3);
            float distance = 0;
            if (ray.Intersects(ref plangeOrientation, out distance))
            {
                // d is the hit point relative to P1; writing it as lambda1·dir1 + lambda2·dir2 and
                // dotting with both edges gives a 2×2 system.
                Vector3 d = ray.Position + (ray.Direction * distance) - P1;
                Vector3 dir1 = (P3 - P1);
                Vector3 dir2 = (P2 - P1);
                float f = Vector3.Dot(dir2, dir2);
                float g = Vector3.Dot(dir2, d);
                float h = Vector3.Dot(dir1, dir1);
                float i = Vector3.Dot(dir1, dir2);
                float j = Vector3.Dot(dir1, d);

                // x is the system's determinant; for a degenerate triangle it is 0, and the
                // resulting infinite or NaN lambdas never pass the test.
                float x = (h * f - i * i);
                float lambda1 = ((f * j - i * g) / x);
                float lambda2 = ((h * g - i * j) / x);
                // Strict comparisons exclude hits on edges. Example: P1 = (0,0,0), P2 = (1,0,0),
                // P3 = (0,1,0) and hit (0.25,0.25,0) give x = 1 and both lambdas 0.25, summing to
                // 0.5.
                bool innerhalb = (lambda1 > 0 && lambda2 > 0 && lambda1 + lambda2 < 1);


                if (innerhalb)
                {
                    outInfo.Distance = distance;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Each vertex goes through SlimToXna.V around XNA's Vector3.Transform; because Triangle is
        /// a struct, this changes only the instance it is called on.
        /// </summary>
        public void Transform(Microsoft.Xna.Framework.Matrix m)
        {
            P1 = SlimToXna.V(Microsoft.Xna.Framework.Vector3.Transform(SlimToXna.V(P1), m));
            P2 = SlimToXna.V(Microsoft.Xna.Framework.Vector3.Transform(SlimToXna.V(P2), m));
            P3 = SlimToXna.V(Microsoft.Xna.Framework.Vector3.Transform(SlimToXna.V(P3), m));
        }
    }
}
