// Part of the XNA Framework 3.1 stand-in: the bytes that a buffer or texture keeps, written and read
// element-wise as in SetData/GetData (see README).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    internal sealed class DataStore
    {
        private readonly byte[] _bytes;

        public DataStore(int sizeInBytes)
        {
            _bytes = new byte[sizeInBytes];
        }

        public int Length => _bytes.Length;

        /// <summary>Copies elementCount elements of data (from startIndex) to offsetInBytes, each stride bytes apart (0: the element size).</summary>
        public void Set<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
        {
            Copy(offsetInBytes, data, startIndex, elementCount, stride, true);
        }

        public void Get<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
        {
            Copy(offsetInBytes, data, startIndex, elementCount, stride, false);
        }

        private void Copy<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int stride, bool write) where T : struct
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            int size = Marshal.SizeOf(typeof(T));
            if (stride == 0) stride = size;
            if (stride < size && elementCount > 1) throw new ArgumentOutOfRangeException(nameof(stride));
            if (startIndex < 0 || elementCount < 0 || startIndex + elementCount > data.Length)
                throw new ArgumentOutOfRangeException(nameof(elementCount));
            if (offsetInBytes < 0 || (elementCount > 0 && offsetInBytes + (elementCount - 1) * stride + size > _bytes.Length))
                throw new InvalidOperationException("The data does not fit the resource's size.");
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr basePtr = handle.AddrOfPinnedObject();
                if (stride == size)
                {
                    IntPtr start = IntPtr.Add(basePtr, startIndex * size);
                    if (write) Marshal.Copy(start, _bytes, offsetInBytes, elementCount * size);
                    else Marshal.Copy(_bytes, offsetInBytes, start, elementCount * size);
                    return;
                }
                for (int i = 0; i < elementCount; i++)
                {
                    IntPtr p = IntPtr.Add(basePtr, (startIndex + i) * size);
                    int at = offsetInBytes + i * stride;
                    if (write) Marshal.Copy(p, _bytes, at, size);
                    else Marshal.Copy(_bytes, at, p, size);
                }
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
