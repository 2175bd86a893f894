// Stand-in for XNA Framework 3.1's VertexStream: keeps the buffer set as a stream's source (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class VertexStream
    {
        internal VertexStream() { }

        public VertexBuffer VertexBuffer { get; private set; }
        public int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vb;
            VertexStride = vertexStride;
        }
    }
}
