// Stand-in for XNA Framework 3.1's VertexPositionTexture (see README).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }

        public static int SizeInBytes => 20;

        public static bool operator ==(VertexPositionTexture a, VertexPositionTexture b) => a.Position == b.Position && a.TextureCoordinate == b.TextureCoordinate;
        public static bool operator !=(VertexPositionTexture a, VertexPositionTexture b) => !(a == b);
        public override bool Equals(object obj) => obj is VertexPositionTexture v && this == v;
        public override int GetHashCode() => Position.GetHashCode() ^ TextureCoordinate.GetHashCode();
    }
}
