using Microsoft.Xna.Framework;
using SlimMath;
namespace MelnoNo.BasicRuntime.Utils
{
    /// <summary>
    /// Conversion between SlimMath Vector2/Vector3 and XNA Vector2/Vector3
    /// </summary>
    public static class SlimToXna
    {

        /// <summary>
        /// converts from slim to xna
        /// </summary>
        public static Microsoft.Xna.Framework.Vector3 V(this SlimMath.Vector3 v)
        {
            // A plain copy of the components; both libraries use the same X, Y, Z layout.
            return new Microsoft.Xna.Framework.Vector3(v.X, v.Y, v.Z);
        }
        
        /// <summary>
        /// converts from xna to slim
        /// </summary>
        public static SlimMath.Vector3 V(this Microsoft.Xna.Framework.Vector3 v)
        {
            return new SlimMath.Vector3(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// converts from slim to xna
        /// </summary>
        public static Microsoft.Xna.Framework.Vector2 V(this SlimMath.Vector2 v)
        {
            return new Microsoft.Xna.Framework.Vector2(v.X, v.Y);
        }

        /// <summary>
        /// converts from xna to slim
        /// </summary>
        public static SlimMath.Vector2 V(this Microsoft.Xna.Framework.Vector2 v)
        {
            return new SlimMath.Vector2(v.X, v.Y);
        }

    } 
}
