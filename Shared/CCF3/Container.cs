using System;
using System.IO;

namespace Shared.CCF3
{
    /// <summary>
    /// A file of format 3 that holds one stream per geometry (or texture) variant: the block
    /// geometry (.ccg), its buffers (.ccb) and the textures (.cct).
    /// Layout (little endian): "CCF3", int32 VariantCount, then for each of the VariantCount + 1
    /// variants (0 is the first, COMMON) an int64 absolute offset and an int64 length, then the
    /// data. A variant that the file does not hold has length 0.
    /// </summary>
    public class Container : IDisposable
    {
        public const string Magic = "CCF3";

        private readonly FileStream _stream;
        private readonly long[] _offsets;
        private readonly long[] _lengths;

        /// <summary>
        /// The number of variants after the first; the file holds VariantCount + 1 streams.
        /// </summary>
        public int VariantCount { get; private set; }

        public Container(string strPath)
        {
            _stream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                BinaryReader br = new BinaryReader(_stream);
                string magic = new string(br.ReadChars(4));
                if (magic != Magic)
                    throw new InvalidDataException("Not a CCF3 container: " + strPath);
                VariantCount = br.ReadInt32();
                if (VariantCount < 0)
                    throw new InvalidDataException("Bad variant count in " + strPath);
                _offsets = new long[VariantCount + 1];
                _lengths = new long[VariantCount + 1];
                for (int i = 0; i <= VariantCount; i++)
                {
                    _offsets[i] = br.ReadInt64();
                    _lengths[i] = br.ReadInt64();
                    if (_offsets[i] < 0 || _lengths[i] < 0 || _offsets[i] + _lengths[i] > _stream.Length)
                        throw new InvalidDataException("Variant " + i + " lies outside of " + strPath);
                }
            }
            catch
            {
                _stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The data of variant iVariant as a stream of its own (empty when the file does not hold
        /// that variant).
        /// </summary>
        public Stream GetVariantStream(int iVariant)
        {
            if (iVariant < 0 || iVariant > VariantCount || _lengths[iVariant] == 0)
                return new MemoryStream(new byte[0], false);
            byte[] data = new byte[_lengths[iVariant]];
            _stream.Position = _offsets[iVariant];
            int iRead = 0;
            while (iRead < data.Length)
            {
                int n = _stream.Read(data, iRead, data.Length - iRead);
                if (n <= 0)
                    throw new EndOfStreamException();
                iRead += n;
            }
            return new MemoryStream(data, false);
        }

        /// <summary>
        /// Where the data of variant iVariant starts in the file.
        /// </summary>
        public long GetAbsolutVariantStreamOffset(int iVariant)
        {
            return _offsets[iVariant];
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
