// Stand-in for SlimMath's MathHelper (see README).
using System;

namespace SlimMath
{
    public static class MathHelper
    {
        public static float DegreesToRadians(float degrees) => degrees * (float)(Math.PI / 180.0);
        public static float RadiansToDegrees(float radians) => radians * (float)(180.0 / Math.PI);
    }
}
