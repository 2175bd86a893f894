/*
 * Holds a triangle's three corners and derives its unit normal from the cross product of edges AB
 * and AC, optionally flipping it away from a given point.
 */
using SlimMath;

namespace MelnoNo.BasicRuntime.Collision
{
	public class Triangle
	{
        public Vector3 A;
        public Vector3 B;
        public Vector3 C;
        public Triangle()
        {
            this.A = Vector3.Zero;
            this.B = Vector3.Zero;
            this.C = Vector3.Zero;
        }
        public Triangle(Vector3 v0, Vector3 v1, Vector3 v2)
        {
            this.A = v0;
            this.B = v1;
            this.C = v2;
        }
        /// <summary>
        /// The normal is negated when its dot product with point minus A is positive, so the result
        /// faces away from the point; a point on the plane keeps the unflipped normal.
        /// </summary>
        public void InverseNormal(ref Vector3 point, out Vector3 inverseNormal)
        {
            this.Normal(out inverseNormal);
            Vector3 pointToA = point - this.A;
            float check = Vector3.Dot(inverseNormal, pointToA);
            if (check > 0f)
            {
                inverseNormal = inverseNormal * -1f;
                return;
            }
        }
        public void Normal(out Vector3 normal)
        {
            normal = Vector3.Zero;
            Vector3 vector = this.B - this.A;
            Vector3 b = this.C - this.A;
            normal = Vector3.Normalize(Vector3.Cross(vector, b));
        }
	}
}
