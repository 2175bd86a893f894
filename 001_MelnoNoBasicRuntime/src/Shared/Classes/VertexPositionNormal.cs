/*
 * Describes a vertex with a position and a normal for XNA vertex buffers: VertexElements declares
 * a Vector3 position at byte 0 and a Vector3 normal at byte 12 of stream 0, and SizeInBytes gives
 * the 24-byte stride of two 12-byte Vector3 values.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shared.Classes
{
    [StructLayout(LayoutKind.Sequential)]
    [System.Serializable()]
    public struct VertexPositionNormal
    {
        /// <summary>
        /// Chaining to this() lets a struct constructor assign auto-properties before their backing
        /// fields are otherwise initialized.
        /// </summary>
        public VertexPositionNormal(Vector3 vecPosition, Vector3 vecNormal):this()
        {
            Position = vecPosition;
            Normal = vecNormal;
        }

        /// <summary>
        /// Size of this vertex, in bytes.
        /// </summary>
        public static int SizeInBytes { get { return 24; } }

        /// <summary>
        /// VertexDeclaration describing the vertex format.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0,0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0,12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
        };

        /// <summary>
        /// Setters are private, so after construction the values can only come from the constructor
        /// or stay zero in a default instance.
        /// </summary>
        public Vector3 Normal { get; private set; }

        public Vector3 Position { get; private set; }
    }
}
