// Stand-in for XNA Framework 3.1's VertexStreamCollection (16 streams) (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class VertexStreamCollection
    {
        private readonly VertexStream[] _streams = new VertexStream[16];

        internal VertexStreamCollection()
        {
            for (int i = 0; i < _streams.Length; i++) _streams[i] = new VertexStream();
        }

        public VertexStream this[int index] => _streams[index];
    }
}
