using System.IO;

namespace Shared.CCF3
{
    /// <summary>
    /// The textures of one variant of a raster (a stream of a .cct container): int32 count, then
    /// for each texture an int64 offset (from the start of the variant stream) and an int64 size;
    /// the texture files (image data) follow.
    /// </summary>
    public class CCT
    {
        private readonly long _lAbsoluteOffset;
        private readonly long[] _offsets;
        private readonly long[] _sizes;

        public CCT(Stream stream, long lAbsoluteVariantStreamOffset)
        {
            _lAbsoluteOffset = lAbsoluteVariantStreamOffset;
            BinaryReader br = new BinaryReader(stream);
            int iCount = br.ReadInt32();
            if (iCount < 0)
                throw new InvalidDataException("Bad texture count");
            _offsets = new long[iCount];
            _sizes = new long[iCount];
            for (int i = 0; i < iCount; i++)
            {
                _offsets[i] = br.ReadInt64();
                _sizes[i] = br.ReadInt64();
                if (_offsets[i] < 0 || _sizes[i] < 0 || _offsets[i] + _sizes[i] > stream.Length)
                    throw new InvalidDataException("Texture " + i + " lies outside of its variant");
            }
        }

        /// <summary>
        /// Where texture iTexture lies in the container file, and its size.
        /// </summary>
        public void GetAbsolutTexturePosition(int iTexture, out long lIndex, out long lSize)
        {
            lIndex = _lAbsoluteOffset + _offsets[iTexture];
            lSize = _sizes[iTexture];
        }
    }
}
