// Stand-in for XNA Framework 3.1's VertexElement (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct VertexElement
    {
        /// <summary>
        /// usageIndex is dropped and there is no UsageIndex property, unlike XNA's VertexElement,
        /// which keeps it.
        /// </summary>
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
                             VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
        }

        public short Stream { get; set; }
        public short Offset { get; set; }
        public VertexElementFormat VertexElementFormat { get; set; }
        public VertexElementMethod VertexElementMethod { get; set; }
        public VertexElementUsage VertexElementUsage { get; set; }

        /// <summary>The element's size in bytes.</summary>
        internal int Size
        {
            get
            {
                switch (VertexElementFormat)
                {
                    case VertexElementFormat.Single: return 4;
                    case VertexElementFormat.Vector2: return 8;
                    case VertexElementFormat.Vector3: return 12;
                    case VertexElementFormat.Vector4: return 16;
                    case VertexElementFormat.Short4: return 8;
                    case VertexElementFormat.HalfVector4: return 8;
                    case VertexElementFormat.Unused: return 0;
                    default: return 4;
                }
            }
        }
    }
}
