// Stand-in for the AviFile library's Avi class (the Video for Windows declarations).
// Only AVICOMPRESSOPTIONS is used by the callers; this stand-in writes uncompressed frames, so the
// options are carried along untouched.
namespace AviFile
{
    public class Avi
    {
        public struct AVICOMPRESSOPTIONS
        {
            public uint fccType;
            public uint fccHandler;
        }
    }
}
