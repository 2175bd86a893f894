// Stand-in for XNA Framework 3.1's VertexPositionColor (see README).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public static int SizeInBytes => 16;

        public static bool operator ==(VertexPositionColor a, VertexPositionColor b) => a.Position == b.Position && a.Color == b.Color;
        public static bool operator !=(VertexPositionColor a, VertexPositionColor b) => !(a == b);
        public override bool Equals(object obj) => obj is VertexPositionColor v && this == v;
        public override int GetHashCode() => Position.GetHashCode() ^ Color.GetHashCode();
    }
}
