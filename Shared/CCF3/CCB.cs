using System.IO;

namespace Shared.CCF3
{
    /// <summary>
    /// The buffers of one variant of a block (a stream of a .ccb container): int32 vertex byte
    /// count, int32 index byte count, the vertex bytes (position, normal, texture coordinate:
    /// 32 bytes a vertex) and the index bytes (16 or 32 bit, as the block's .ccg says).
    /// </summary>
    public class CCB
    {
        private static byte[] _readBuffer;
        private static readonly object _lock = new object();

        private readonly byte[] _vertexData;
        private readonly byte[] _indexData;

        public CCB(Stream stream)
        {
            BinaryReader br = new BinaryReader(stream);
            int iVertexBytes = br.ReadInt32();
            int iIndexBytes = br.ReadInt32();
            if (iVertexBytes < 0 || iIndexBytes < 0 || 8L + iVertexBytes + iIndexBytes > stream.Length)
                throw new InvalidDataException("Bad buffer sizes in block buffers");
            _vertexData = new byte[iVertexBytes];
            _indexData = new byte[iIndexBytes];
            lock (_lock)
            {
                // one read buffer is kept between blocks, so that loading many blocks does not
                // allocate (and fragment) a large buffer for each
                int iMax = System.Math.Max(iVertexBytes, iIndexBytes);
                if (_readBuffer == null || _readBuffer.Length < iMax)
                    _readBuffer = new byte[iMax];
                ReadExactly(stream, _readBuffer, iVertexBytes);
                System.Buffer.BlockCopy(_readBuffer, 0, _vertexData, 0, iVertexBytes);
                ReadExactly(stream, _readBuffer, iIndexBytes);
                System.Buffer.BlockCopy(_readBuffer, 0, _indexData, 0, iIndexBytes);
            }
        }

        private static void ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int iRead = 0;
            while (iRead < count)
            {
                int n = stream.Read(buffer, iRead, count - iRead);
                if (n <= 0)
                    throw new EndOfStreamException();
                iRead += n;
            }
        }

        public void GetRawBufferArrays(out byte[] vertexData, out int vertexDataLength, out byte[] indexData, out int indexDataLength)
        {
            vertexData = _vertexData;
            vertexDataLength = _vertexData.Length;
            indexData = _indexData;
            indexDataLength = _indexData.Length;
        }

        /// <summary>
        /// Drops the read buffer kept between blocks (when the model is closed).
        /// </summary>
        public static void DisposeHeapFragmentationArrays()
        {
            lock (_lock)
            {
                _readBuffer = null;
            }
        }
    }
}
