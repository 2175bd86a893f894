// Stand-in for the AviFile library's AviManager (a wrapper of the Windows AVIFile API).
// It writes a real RIFF AVI file: one video stream of uncompressed DIB frames ("00db" chunks),
// an "idx1" index, and headers whose sizes and frame counts are filled in on Close.
// No codecs are at hand, so no compression is applied and no codec dialog is shown.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace AviFile
{
    /// <summary>
    /// Writes a single uncompressed video stream into a new AVI file, and unlike the AviFile
    /// library it cannot open an existing file or take a second stream. AddVideoStream writes the
    /// header chunks with zero placeholders, remembers where they are and adds the first frame.
    /// Each frame is then appended with its offset from the "movi" tag recorded. Close appends the
    /// index and writes the real sizes and frame counts over the placeholders.
    /// </summary>
    public class AviManager
    {
        private readonly BinaryWriter _writer;
        private VideoStream _stream;
        private readonly List<long> _listFrameOffsets = new List<long>();
        private readonly List<int> _listFrameSizes = new List<int>();
        private long _posRiffSize, _posMoviSize, _posMovi, _posTotalFrames, _posLength;

        public AviManager(string fileName, bool open)
        {
            if (open)
            {
                throw new NotSupportedException("This AviFile stand-in only writes new AVI files.");
            }
            _writer = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write));
        }

        public VideoStream AddVideoStream(Avi.AVICOMPRESSOPTIONS compressOptions, double frameRate, Bitmap firstFrame)
        {
            if (_stream != null)
            {
                throw new NotSupportedException("This AviFile stand-in writes one video stream.");
            }
            _stream = new VideoStream(this, frameRate, firstFrame);
            WriteHeaders();
            _stream.AddFrame(firstFrame);
            return _stream;
        }

        /// <summary>
        /// As above; showing a codec dialog is not possible without codecs, so the options stay as
        /// they are and the stream is written uncompressed.
        /// </summary>
        public VideoStream AddVideoStream(bool isCompressed, double frameRate, Bitmap firstFrame, ref Avi.AVICOMPRESSOPTIONS compressOptions)
        {
            return AddVideoStream(compressOptions, frameRate, firstFrame);
        }

        private void FourCC(string s)
        {
            _writer.Write(Encoding.ASCII.GetBytes(s));
        }

        private void WriteHeaders()
        {
            int iFrameSize = _stream.FrameSize;
            FourCC("RIFF");
            _posRiffSize = _writer.BaseStream.Position;
            _writer.Write(0);
            FourCC("AVI ");
            FourCC("LIST");
            _writer.Write(4 + 8 + 56 + 8 + 4 + 8 + 56 + 8 + 40);
            FourCC("hdrl");

            FourCC("avih");
            _writer.Write(56);
            _writer.Write((int)Math.Round(1000000.0 / _stream.FrameRate)); // microseconds per frame
            _writer.Write((int)Math.Round(iFrameSize * _stream.FrameRate)); // max bytes per second
            _writer.Write(0);                                               // padding granularity
            _writer.Write(0x10);                                            // AVIF_HASINDEX
            _posTotalFrames = _writer.BaseStream.Position;
            _writer.Write(0);                                               // total frames
            _writer.Write(0);                                               // initial frames
            _writer.Write(1);                                               // streams
            _writer.Write(iFrameSize);                                      // suggested buffer size
            _writer.Write(_stream.Width);
            _writer.Write(_stream.Height);
            _writer.Write(new byte[16]);                                    // reserved

            FourCC("LIST");
            _writer.Write(4 + 8 + 56 + 8 + 40);
            FourCC("strl");
            FourCC("strh");
            _writer.Write(56);
            FourCC("vids");
            FourCC("DIB ");
            _writer.Write(0);                                               // flags
            _writer.Write((short)0);                                        // priority
            _writer.Write((short)0);                                        // language
            _writer.Write(0);                                               // initial frames
            _writer.Write(1000);                                            // scale
            _writer.Write((int)Math.Round(_stream.FrameRate * 1000));       // rate: rate / scale = frames per second
            _writer.Write(0);                                               // start
            _posLength = _writer.BaseStream.Position;
            _writer.Write(0);                                               // length in frames
            _writer.Write(iFrameSize);                                      // suggested buffer size
            _writer.Write(-1);                                              // quality
            _writer.Write(0);                                               // sample size
            _writer.Write((short)0);
            _writer.Write((short)0);
            _writer.Write((short)_stream.Width);
            _writer.Write((short)_stream.Height);

            FourCC("strf");
            _writer.Write(40);                                              // BITMAPINFOHEADER
            _writer.Write(40);
            _writer.Write(_stream.Width);
            _writer.Write(_stream.Height);                                  // positive: bottom-up rows
            _writer.Write((short)1);
            _writer.Write((short)_stream.BitCount);
            _writer.Write(0);                                               // BI_RGB
            _writer.Write(iFrameSize);
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(0);

            FourCC("LIST");
            _posMoviSize = _writer.BaseStream.Position;
            _writer.Write(0);
            _posMovi = _writer.BaseStream.Position;
            FourCC("movi");
        }

        internal void WriteFrame(byte[] arrDib)
        {
            _listFrameOffsets.Add(_writer.BaseStream.Position - _posMovi);
            _listFrameSizes.Add(arrDib.Length);
            FourCC("00db");
            _writer.Write(arrDib.Length);
            _writer.Write(arrDib);
            if ((arrDib.Length & 1) != 0)
            {
                _writer.Write((byte)0);
            }
        }

        public void Close()
        {
            if (_stream != null)
            {
                long posMoviEnd = _writer.BaseStream.Position;
                FourCC("idx1");
                _writer.Write(16 * _listFrameOffsets.Count);
                for (int i = 0; i < _listFrameOffsets.Count; i++)
                {
                    FourCC("00db");
                    _writer.Write(0x10);                                    // AVIIF_KEYFRAME
                    _writer.Write((int)_listFrameOffsets[i]);
                    _writer.Write(_listFrameSizes[i]);
                }
                long posEnd = _writer.BaseStream.Position;
                Patch(_posRiffSize, posEnd - 8);
                Patch(_posMoviSize, posMoviEnd - _posMovi);
                Patch(_posTotalFrames, _listFrameOffsets.Count);
                Patch(_posLength, _listFrameOffsets.Count);
                _stream = null;
            }
            _writer.Close();
        }

        private void Patch(long lPosition, long lValue)
        {
            _writer.Seek((int)lPosition, SeekOrigin.Begin);
            _writer.Write((int)lValue);
            _writer.Seek(0, SeekOrigin.End);
        }
    }
}
