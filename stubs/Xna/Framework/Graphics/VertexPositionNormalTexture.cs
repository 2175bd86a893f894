// Stand-in for XNA Framework 3.1's VertexPositionNormalTexture (see README).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }

        public static int SizeInBytes => 32;

        public static bool operator ==(VertexPositionNormalTexture a, VertexPositionNormalTexture b) => a.Position == b.Position && a.Normal == b.Normal && a.TextureCoordinate == b.TextureCoordinate;
        public static bool operator !=(VertexPositionNormalTexture a, VertexPositionNormalTexture b) => !(a == b);
        public override bool Equals(object obj) => obj is VertexPositionNormalTexture v && this == v;
        public override int GetHashCode() => Position.GetHashCode() ^ Normal.GetHashCode() ^ TextureCoordinate.GetHashCode();
    }
}
