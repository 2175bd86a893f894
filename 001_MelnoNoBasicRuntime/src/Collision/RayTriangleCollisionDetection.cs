/*
 * Tests whether a ray hits a triangle by intersecting it with the triangle's plane and then
 * checking the hit point's barycentric coordinates against vecP0's two edges.
 */
using SlimMath;

namespace MelnoNo.BasicRuntime.Collision
{
	public static class RayTriangleCollisionDetection
	{
        internal static bool CheckRayTriangleIntersection(Ray rayCursor, ref Vector3 vecP0, ref Vector3 vecP1, ref Vector3 vecP2, out IntersectInformation outInfo)
        {
            outInfo = default(IntersectInformation);
            Plane p = new Plane(vecP0, vecP1, vecP2);

            float num;
            if (rayCursor.Intersects(ref p, out num) == false)
            {
                return false;
            }
            Vector3 vector = rayCursor.Position + rayCursor.Direction * (float)num - vecP0;
            Vector3 vector2 = vecP2 - vecP0;
            Vector3 vector3 = vecP1 - vecP0;
            float num2 = Vector3.Dot(vector3, vector3);
            float num3 = Vector3.Dot(vector3, vector);
            float num4 = Vector3.Dot(vector2, vector2);
            float num5 = Vector3.Dot(vector2, vector3);
            float num6 = Vector3.Dot(vector2, vector);
            // num7 is the Gram determinant of the two edges, and it is zero for a collinear
            // triangle; the divisions then give infinity or NaN, and the test below fails.
            float num7 = num4 * num2 - num5 * num5;
            float num8 = (num2 * num6 - num5 * num3) / num7;
            float num9 = (num4 * num3 - num5 * num6) / num7;
            // Points on an edge count as hits, and on a miss outInfo keeps its default.
            if (num8 >= 0f && num9 >= 0f && num8 + num9 <= 1f)
            {
                outInfo.Distance = (float)num;
                return true;
            }
            return false;
        }
    }
}
