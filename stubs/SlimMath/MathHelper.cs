// Stand-in for SlimMath's MathHelper (see README).
using System;

namespace SlimMath
{
    public static class MathHelper
    {
        public static float DegreesToRadians(float degrees) => degrees * (float)(System.Math.PI / 180.0);

        public static class Math
        {
            public const float PIfloat = (float)System.Math.PI;
        }
    }
}
