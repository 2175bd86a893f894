/*
 * Describes a vertex with a texture coordinate, a normal and a position for XNA vertex buffers.
 * VertexElements lays them out in stream 0 as a Vector2 at byte 0, a Vector3 normal at byte 8 and
 * a Vector3 position at byte 20. SizeInBytes returns the resulting 32-byte stride, 8 + 12 + 12.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shared.Classes
{
    [Serializable()]
    public struct VertexTextureNormalPosition
    {
        /// <summary>
        /// Arguments come in the same order as the declared elements (texture, normal, position),
        /// and this() is required before assigning auto-properties in a struct.
        /// </summary>
        public VertexTextureNormalPosition(Vector2 vecTexture, Vector3 vecNormal, Vector3 vecPosition)
            : this()
        {
            Texture = vecTexture;
            Position = vecPosition;
            Normal = vecNormal;
        }

        /// <summary>
        /// Size of this vertex, in bytes.
        /// </summary>
        public static int SizeInBytes { get { return 32; } }

        /// <summary>
        /// VertexDeclaration describing the vertex format.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0,0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0,8, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0,20, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
        };

        /// <summary>
        /// Texture
        /// </summary>
        public Vector2 Texture
        {
            // Public setters let callers change the coordinate on a copy or directly on an array
            // element.
            get;
            set;
        }

        /// <summary>
        /// Normal
        /// </summary>
        public Vector3 Normal
        {
            get;
            set;
        }

        /// <summary>
        /// Position
        /// </summary>
        public Vector3 Position
        {
            // Position is the last element, at byte offset 20.
            get;
            set;
        }
    }
}
