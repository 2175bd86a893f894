using System;
using System.Drawing;

namespace MelnoNo.DesktopRuntime.Video.Formats
{
    /// <summary>
    /// Windows Media Video output. Its encoder, the Windows Media runtime, can't be had here, so
    /// this writer is a plain stand-in: it is listed among the formats, and starting a recording
    /// with it reports that the format cannot be written.
    /// </summary>
    internal class WmvWriter : VideoWriter
    {
        public override string Name { get { return "Windows Media Video"; } }
        public override string Extension { get { return ".wmv"; } }

        internal override void Initialize(string strFilename, int iWidth, int iHeight)
        {
            throw new NotSupportedException("The Windows Media encoder is not available, so " + Extension + " files cannot be written.");
        }

        internal override void AddFrame(Bitmap bmp)
        {
            throw new NotSupportedException("The Windows Media encoder is not available.");
        }

        internal override void Dispose()
        {
        }
    }
}
