// Stand-in for XNA Framework 3.1's VertexDeclaration: keeps its elements (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexDeclaration : GraphicsResource
    {
        private readonly VertexElement[] _elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) : base(graphicsDevice)
        {
            if (elements == null || elements.Length == 0) throw new ArgumentNullException(nameof(elements));
            _elements = (VertexElement[])elements.Clone();
        }

        public VertexElement[] GetVertexElements() => (VertexElement[])_elements.Clone();

        /// <summary>The size of one vertex of the given stream: the end of its last element.</summary>
        public int GetVertexStrideSize(int stream)
        {
            int size = 0;
            foreach (VertexElement e in _elements)
                if (e.Stream == stream) size = Math.Max(size, e.Offset + e.Size);
            return size;
        }
    }
}
