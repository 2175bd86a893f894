/*
 * Every shape ends up in the private BuildTriangleList overload that takes buffers, which wraps
 * one vertex buffer and one index buffer into an OverlayPrototype of render type Colored, with
 * buffer id 0 and a single part that covers the whole buffer. The box builders produce eight white
 * corners indexed by BoxTriangles, and the circle builder produces a triangle fan. The two
 * BuildComplexGeometry overloads take their vertices and indices from the caller, either as arrays
 * or as raw bytes, and keep the vertex colours given. The device is only used to create the
 * buffers and the vertex declaration.
 */
using System;
using System.Collections.Generic;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Utils;
using Shared.Classes;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// The solid unit shapes that the stock overlays scale and place: boxes (centred, on the
    /// lower front left corner, on the lower centre, or a real bounding box) and a flat circle.
    /// Each is one white triangle list in buffer 0, part 0, so that colour comes from the overlay's
    /// material; the bordered boxes add their outline as buffer 1.
    /// </summary>
    internal partial class OverlayManager
    {
        /// <summary>Corner order as in the box outlines: bit 1 +x, bit 2 upper, odd index back.</summary>
        private static readonly short[] BoxTriangles =
        {
            0, 2, 1, 1, 2, 3,   // lower
            4, 5, 6, 5, 7, 6,   // upper
            0, 4, 2, 2, 4, 6,   // front
            1, 3, 5, 3, 7, 5,   // back
            0, 1, 4, 1, 5, 4,   // left
            2, 6, 3, 3, 6, 7    // right
        };

        /// <summary>
        /// Unit cube centred on the origin, running from -0.5 to 0.5 on every axis, with its front
        /// face at z = +0.5.
        /// </summary>
        private static OverlayPrototype BuildBoxCenterGeometry(GraphicsDevice dxDevice, string strName)
        {
            return BuildSolidBox(dxDevice, strName, new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, 0.5f, -0.5f));
        }

        /// <summary>
        /// Unit cube whose lower left back corner sits at the origin; it fills 0..1 on every axis,
        /// with its front face at z = 1.
        /// </summary>
        private static OverlayPrototype BuildBoxLowerFrontLeftGeometry(GraphicsDevice dxDevice, string strName)
        {
            return BuildSolidBox(dxDevice, strName, new Vector3(0f, 0f, 1f), new Vector3(1f, 1f, 0f));
        }

        /// <summary>
        /// Unit cube centred in x and z and standing on the origin, with y running from 0 to 1.
        /// </summary>
        private static OverlayPrototype BuildBoxLowerCenterGeometry(GraphicsDevice dxDevice, string strName)
        {
            return BuildSolidBox(dxDevice, strName, new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 1f, -0.5f));
        }

        private static OverlayPrototype BuildBoxRealGeometry(GraphicsDevice dxDevice, BoundingBox3D box, string strName)
        {
            // The corners are placed at the indices that BoxTriangles expects (0 left lower front
            // up to 7 right upper back), so the box's own corners are used as they are and need
            // not be axis-aligned.
            var corners = new[]
            {
                box.vecLeftLowerFront, box.vecLeftLowerBack, box.vecRightLowerFront, box.vecRightLowerBack,
                box.vecLeftUpperFront, box.vecLeftUpperBack, box.vecRightUpperFront, box.vecRightUpperBack
            };
            var vertices = new VertexPositionColor[8];
            for (int i = 0; i < 8; i++)
                vertices[i] = new VertexPositionColor(SlimToXna.V(corners[i]), Color.White);
            return BuildTriangleList(dxDevice, strName, vertices, BoxTriangles);
        }

        /// <summary>A box from its lower-left-front corner to its upper-right-back corner.</summary>
        private static OverlayPrototype BuildSolidBox(GraphicsDevice dxDevice, string strName, Vector3 vecLowerLeftFront, Vector3 vecUpperRightBack)
        {
            var vertices = new VertexPositionColor[8];
            for (int i = 0; i < 8; i++)
            {
                // Each bit picks between the two corners; for example i = 5 (bits 4 and 1 set)
                // gives left, upper and back, which is (-0.5, 0.5, -0.5) for the centred box.
                var v = new Vector3(
                    (i & 2) != 0 ? vecUpperRightBack.X : vecLowerLeftFront.X,
                    (i & 4) != 0 ? vecUpperRightBack.Y : vecLowerLeftFront.Y,
                    (i & 1) != 0 ? vecUpperRightBack.Z : vecLowerLeftFront.Z);
                vertices[i] = new VertexPositionColor(v, Color.White);
            }
            return BuildTriangleList(dxDevice, strName, vertices, BoxTriangles);
        }

        /// <summary>A disc of radius 1 around the origin in the given plane, as a fan of triangles.</summary>
        private static OverlayPrototype BuildCircleGeometry(GraphicsDevice dxDevice, string strName, int segments, CoordinateSystemPlane plane)
        {
            // Fewer than three segments are raised to three, so the smallest disc is a triangle;
            // vertex 0 is the centre and vertices 1..segments lie on the rim.
            segments = Math.Max(3, segments);
            var vertices = new VertexPositionColor[segments + 1];
            vertices[0] = new VertexPositionColor(Vector3.Zero, Color.White);
            for (int i = 0; i < segments; i++)
            {
                // With segments = 4 the rim points sit at 0, 90, 180 and 270 degrees.
                double a = 2 * Math.PI * i / segments;
                float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
                // XY gives (cos, sin, 0) and YZ gives (0, cos, sin); any other plane is treated as
                // XZ, giving (cos, 0, sin).
                Vector3 v = plane == CoordinateSystemPlane.XY ? new Vector3(c, s, 0) : plane == CoordinateSystemPlane.YZ ? new Vector3(0, c, s) : new Vector3(c, 0, s);
                vertices[i + 1] = new VertexPositionColor(v, Color.White);
            }
            var indices = new short[segments * 3];
            for (int i = 0; i < segments; i++)
            {
                indices[3 * i] = 0;
                indices[3 * i + 1] = (short)(i + 1);
                // The last triangle wraps back to the first rim vertex: with segments = 4, i = 3
                // gives 0, 4, 1.
                indices[3 * i + 2] = (short)((i + 1) % segments + 1);
            }
            return BuildTriangleList(dxDevice, strName, vertices, indices);
        }

        private static OverlayPrototype BuildTriangleList(GraphicsDevice dxDevice, string strName, VertexPositionColor[] vertices, short[] indices)
        {
            // Buffer sizes are given in bytes, as the vertex count times the size of one
            // VertexPositionColor.
            VertexBuffer vb = new VertexBuffer(dxDevice, vertices.Length * VertexPositionColor.SizeInBytes, BufferUsage.None);
            vb.SetData(vertices);
            // The generated shapes always use 16-bit indices.
            IndexBuffer ib = new IndexBuffer(dxDevice, indices.Length * sizeof(short), BufferUsage.None, IndexElementSize.SixteenBits);
            ib.SetData(indices);
            return BuildTriangleList(dxDevice, strName, vb, vertices.Length, ib, indices.Length);
        }

        /// <summary>A white triangle list from coloured vertices and 16-bit (value1) or 32-bit (value2) indices.</summary>
        internal static OverlayPrototype BuildComplexGeometry(GraphicsDevice dxDevice, string strName, Pair<ushort[], int[]> indexbuffer, VertexPositionColor[] vertices, BufferUsage usage)
        {
            VertexBuffer vb = new VertexBuffer(dxDevice, vertices.Length * VertexPositionColor.SizeInBytes, usage);
            vb.SetData(vertices);
            IndexBuffer ib;
            int iIndexCount;
            // The 16-bit array is used whenever value1 is set; otherwise value2 has to hold the
            // 32-bit indices.
            if (indexbuffer.value1 != null)
            {
                iIndexCount = indexbuffer.value1.Length;
                ib = new IndexBuffer(dxDevice, iIndexCount * sizeof(ushort), usage, IndexElementSize.SixteenBits);
                ib.SetData(indexbuffer.value1);
            }
            else
            {
                iIndexCount = indexbuffer.value2.Length;
                ib = new IndexBuffer(dxDevice, iIndexCount * sizeof(int), usage, IndexElementSize.ThirtyTwoBits);
                ib.SetData(indexbuffer.value2);
            }
            return BuildTriangleList(dxDevice, strName, vb, vertices.Length, ib, iIndexCount);
        }

        /// <summary>The same from the raw bytes of a VertexPositionColor buffer and an index buffer.</summary>
        internal static OverlayPrototype BuildComplexGeometry(GraphicsDevice dxDevice, string strName, byte[] bytesIndexBuffer, IndexElementSize indexSize, byte[] bytesVertexBuffer, BufferUsage usage)
        {
            VertexBuffer vb = new VertexBuffer(dxDevice, bytesVertexBuffer.Length, usage);
            vb.SetData(bytesVertexBuffer);
            IndexBuffer ib = new IndexBuffer(dxDevice, bytesIndexBuffer.Length, usage, indexSize);
            ib.SetData(bytesIndexBuffer);
            // Counts are derived from the byte lengths: 600 index bytes at SixteenBits give 300
            // indices, which the part turns into 100 triangles; the vertex count is the vertex
            // byte length divided by VertexPositionColor.SizeInBytes.
            int iIndexCount = bytesIndexBuffer.Length / (indexSize == IndexElementSize.SixteenBits ? 2 : 4);
            return BuildTriangleList(dxDevice, strName, vb, bytesVertexBuffer.Length / VertexPositionColor.SizeInBytes, ib, iIndexCount);
        }

        private static OverlayPrototype BuildTriangleList(GraphicsDevice dxDevice, string strName, VertexBuffer vb, int iVertexCount, IndexBuffer ib, int iIndexCount)
        {
            // Colored rendering takes the colour from the vertices, which the stock shapes set to
            // white.
            OverlayPrototype prototype = new OverlayPrototype(strName, Overlay.OverlayRenderType.Colored);
            var buffer = new OverlayGeometryBuffer(typeof(VertexPositionColor), iVertexCount, iIndexCount);
            // Buffer id 0 is the key under which the buffer and its part list are stored in the
            // prototype.
            buffer.Id = new OverlayPrototype.IdxBuf(0);
            buffer.Vertices = vb;
            buffer.Indices = ib;
            // Identity transform, so the vertices are used as they are in prototype space.
            buffer.Transformation = Matrix.Identity;
            buffer.VertexDeclaration = new VertexDeclaration(dxDevice, VertexPositionColor.VertexElements);
            prototype.Buffers.Add(buffer.Id, buffer);

            // One part spans the whole buffer; it draws iIndexCount / 3 triangles and has part
            // index 0 of buffer 0.
            var parts = new List<OverlayGeometryPart>(1)
            {
                new OverlayGeometryPart(buffer, PrimitiveType.TriangleList, iVertexCount, iIndexCount / 3, new OverlayPrototype.IdxPart(buffer.Id, 0))
            };
            // Parts are keyed by the same buffer id as the buffer itself.
            prototype.Parts.Add(buffer.Id, parts);
            return prototype;
        }
    }
}
