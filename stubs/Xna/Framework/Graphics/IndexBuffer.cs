// Stand-in for XNA Framework 3.1's IndexBuffer: keeps its data, draws nothing (see README).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class IndexBuffer : GraphicsResource
    {
        private readonly DataStore _data;

        /// <summary>
        /// The bytes live in a managed array, zeroed until set, not in device memory; usage is
        /// recorded but does not limit reads or writes.
        /// </summary>
        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize) : base(graphicsDevice)
        {
            if (sizeInBytes <= 0) throw new ArgumentOutOfRangeException(nameof(sizeInBytes));
            _data = new DataStore(sizeInBytes);
            BufferUsage = usage;
            IndexElementSize = elementSize;
        }

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
            : this(graphicsDevice, Marshal.SizeOf(indexType) * elementCount, usage, SizeOf(indexType))
        {
        }

        private static IndexElementSize SizeOf(Type indexType)
        {
            int size = Marshal.SizeOf(indexType);
            if (size == 2) return IndexElementSize.SixteenBits;
            if (size == 4) return IndexElementSize.ThirtyTwoBits;
            throw new ArgumentOutOfRangeException(nameof(indexType), "Indices are 16 or 32 bits.");
        }

        public int SizeInBytes => _data.Length;
        public BufferUsage BufferUsage { get; private set; }
        public IndexElementSize IndexElementSize { get; private set; }

        public void SetData<T>(T[] data) where T : struct => SetData(0, data, 0, data.Length);
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct => SetData(0, data, startIndex, elementCount);
        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            ThrowIfDisposed();
            _data.Set(offsetInBytes, data, startIndex, elementCount, 0);
        }

        public void GetData<T>(T[] data) where T : struct => GetData(0, data, 0, data.Length);
        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct => GetData(0, data, startIndex, elementCount);
        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            ThrowIfDisposed();
            _data.Get(offsetInBytes, data, startIndex, elementCount, 0);
        }
    }
}
