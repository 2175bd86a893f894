// Stand-in for XNA Framework 3.1's MathHelper: real math (see README).
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2.0);
        public const float PiOver2 = (float)(Math.PI / 2.0);
        public const float PiOver4 = (float)(Math.PI / 4.0);

        /// <summary>
        /// If min &gt; max and value &gt; max this gives max, where XNA's Clamp gives min.
        /// </summary>
        public static float Clamp(float value, float min, float max) => value > max ? max : (value < min ? min : value);
        public static float Lerp(float value1, float value2, float amount) => value1 + (value2 - value1) * amount;
        public static float Max(float value1, float value2) => Math.Max(value1, value2);
        public static float Min(float value1, float value2) => Math.Min(value1, value2);
    }
}
