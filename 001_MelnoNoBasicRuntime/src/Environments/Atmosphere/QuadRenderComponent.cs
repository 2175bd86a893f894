/*
 * Draws an axis-aligned quad between two corner points as two indexed triangles, built from user
 * arrays on every call. The four vertices keep fixed texture coordinates, and Render rewrites only
 * their X and Y, so the quad can be resized each frame without reallocating. Z stays 0.
 */
using Microsoft.Xna.Framework.Graphics;
using SlimMath;

namespace MelnoNo.BasicRuntime.Environments.Atmosphere
{
    /// <summary>
    /// Bildschirmfuellendes Quad. Alle Berechnungen der Vertexshader werden fuer alle 4 Eckpunkte genau einmal ausgefuehrt,
    /// anschliessend werden die Werte interpoliert und von den Pixelshadern genutzt.
    /// </summary>
    class QuadRenderComponent
    {
        private readonly Microsoft.Xna.Framework.Graphics.VertexPositionTexture[] _arrVertices;
        private readonly short[] _arrIndices;
        private VertexDeclaration _declVertices;
        private Microsoft.Xna.Framework.Graphics.GraphicsDevice _dxDevice;

        internal QuadRenderComponent(Microsoft.Xna.Framework.Graphics.GraphicsDevice dxDevice)
        {
            _dxDevice = dxDevice;
            _declVertices = new VertexDeclaration(_dxDevice, Microsoft.Xna.Framework.Graphics.VertexPositionTexture.VertexElements);
            _arrVertices = new[]
                               {
                                   new Microsoft.Xna.Framework.Graphics.VertexPositionTexture(new Microsoft.Xna.Framework.Vector3(0, 0, 0), new Microsoft.Xna.Framework.Vector2(1, 1)),
                                   new Microsoft.Xna.Framework.Graphics.VertexPositionTexture(new Microsoft.Xna.Framework.Vector3(0, 0, 0), new Microsoft.Xna.Framework.Vector2(0, 1)),
                                   new Microsoft.Xna.Framework.Graphics.VertexPositionTexture(new Microsoft.Xna.Framework.Vector3(0, 0, 0), new Microsoft.Xna.Framework.Vector2(0, 0)),
                                   new Microsoft.Xna.Framework.Graphics.VertexPositionTexture(new Microsoft.Xna.Framework.Vector3(0, 0, 0), new Microsoft.Xna.Framework.Vector2(1, 0)),
                               };
            // Triangles 0-1-2 and 2-3-0 share the diagonal from vertex 0 to vertex 2.
            _arrIndices = new short[6] { 0, 1, 2, 2, 3, 0 };
        }

        internal void Dispose()
        {
            if (_declVertices != null)
            {
                _declVertices.Dispose();
                _declVertices = null;
            }
            _dxDevice = null;
        }

        internal void Render(Vector2 v1, Vector2 v2)
        {
            // After Dispose the declaration is null and the device reference is cleared, so Render
            // then returns here and draws nothing.
            if (_declVertices == null) return;
            _dxDevice.VertexDeclaration = _declVertices;

            // v1 and v2 are opposite corners. Example: v1 (-1, 1) and v2 (1, -1) give vertex 0 at
            // (1, 1) with UV (1, 1), vertex 1 at (-1, 1) with UV (0, 1), vertex 2 at (-1, -1) with
            // UV (0, 0), and vertex 3 at (1, -1) with UV (1, 0).
            _arrVertices[0].Position.X = v2.X;
            _arrVertices[0].Position.Y = v1.Y;
            _arrVertices[1].Position.X = v1.X;
            _arrVertices[1].Position.Y = v1.Y;
            _arrVertices[2].Position.X = v1.X;
            _arrVertices[2].Position.Y = v2.Y;
            _arrVertices[3].Position.X = v2.X;
            _arrVertices[3].Position.Y = v2.Y;

            _dxDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _arrVertices, 0, 4, _arrIndices, 0, 2);
        }
    }
}
