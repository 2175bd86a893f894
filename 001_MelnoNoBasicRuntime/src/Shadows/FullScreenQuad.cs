using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelnoNo.BasicRuntime.Shadows
{
    /// <summary>
    /// A quad over the whole render target in clip space, drawn for the screen-space passes of the
    /// shadow effect. The Z of each vertex holds the index of its far frustum corner, which the
    /// occlusion shader looks up to rebuild view-space positions.
    /// </summary>
    internal class FullScreenQuad : IDisposable
    {
        private readonly VertexPositionTexture[] _arrVertices;
        private static readonly short[] Indices = { 0, 1, 2, 2, 3, 0 };
        private VertexDeclaration _declVertices;

        internal FullScreenQuad(GraphicsDevice dxDevice)
        {
            _declVertices = new VertexDeclaration(dxDevice, VertexPositionTexture.VertexElements);
            _arrVertices = new[]
            {
                new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(1, 1, 1), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(1, -1, 2), new Vector2(1, 1)),
                new VertexPositionTexture(new Vector3(-1, -1, 3), new Vector2(0, 1)),
            };
        }

        internal void Draw(GraphicsDevice dxDevice)
        {
            dxDevice.VertexDeclaration = _declVertices;
            dxDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _arrVertices, 0, 4, Indices, 0, 2);
        }

        public void Dispose()
        {
            if (_declVertices != null)
            {
                _declVertices.Dispose();
                _declVertices = null;
            }
        }
    }
}
