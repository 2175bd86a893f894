// Stand-in for XNA Framework 3.1's VertexBuffer: keeps its data, draws nothing (see README).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexBuffer : GraphicsResource
    {
        private readonly DataStore _data;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) : base(graphicsDevice)
        {
            if (sizeInBytes <= 0) throw new ArgumentOutOfRangeException(nameof(sizeInBytes));
            _data = new DataStore(sizeInBytes);
            BufferUsage = usage;
        }

        public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int elementCount, BufferUsage usage)
            : this(graphicsDevice, Marshal.SizeOf(vertexType) * elementCount, usage)
        {
        }

        public int SizeInBytes => _data.Length;
        public BufferUsage BufferUsage { get; private set; }

        public void SetData<T>(T[] data) where T : struct => SetData(0, data, 0, data.Length, 0);
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct => SetData(0, data, startIndex, elementCount, 0);
        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            ThrowIfDisposed();
            _data.Set(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }

        public void GetData<T>(T[] data) where T : struct => GetData(0, data, 0, data.Length, 0);
        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct => GetData(0, data, startIndex, elementCount, 0);
        /// <summary>
        /// Usage is not checked here, while XNA throws NotSupportedException when GetData is called
        /// on a buffer made with BufferUsage.WriteOnly.
        /// </summary>
        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            ThrowIfDisposed();
            _data.Get(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }
    }
}
