// Stand-in for XNA Framework 3.1's Viewport: real math for Project/Unproject (Direct3D depth 0..1) (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        public float AspectRatio => Height == 0 ? 0f : (float)Width / Height;

        /// <summary>World position to screen position (x, y in pixels, z the depth).</summary>
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = world * view * projection;
            Vector3 v = Vector3.Transform(source, m);
            float w = source.X * m.M14 + source.Y * m.M24 + source.Z * m.M34 + m.M44;
            if (Math.Abs(w - 1f) > float.Epsilon) v /= w;
            return new Vector3((v.X + 1f) * 0.5f * Width + X,
                               (-v.Y + 1f) * 0.5f * Height + Y,
                               v.Z * (MaxDepth - MinDepth) + MinDepth);
        }

        /// <summary>Screen position (x, y in pixels, z the depth) to world position.</summary>
        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = Matrix.Invert(world * view * projection);
            Vector3 ndc = new Vector3((source.X - X) / Width * 2f - 1f,
                                      -((source.Y - Y) / Height * 2f - 1f),
                                      (source.Z - MinDepth) / (MaxDepth - MinDepth));
            Vector3 v = Vector3.Transform(ndc, m);
            float w = ndc.X * m.M14 + ndc.Y * m.M24 + ndc.Z * m.M34 + m.M44;
            if (Math.Abs(w - 1f) > float.Epsilon) v /= w;
            return v;
        }
    }
}
