using System.IO;

namespace Shared.Classes
{
    /// <summary>
    /// Wraps the stream of an archive file (.cco, .ccq, ...) that is stored under its own
    /// extension. How the maker disguised such archives is not known here, so the wrapper passes
    /// the bytes through unchanged: the program reads and writes plain zip archives. Closing it
    /// closes the wrapped stream.
    /// </summary>
    public class MasqueradedZipStream : Stream
    {
        private readonly Stream _inner;

        public MasqueradedZipStream(Stream inner)
        {
            _inner = inner;
        }

        public override bool CanRead { get { return _inner.CanRead; } }
        public override bool CanSeek { get { return _inner.CanSeek; } }
        public override bool CanWrite { get { return _inner.CanWrite; } }
        public override long Length { get { return _inner.Length; } }

        public override long Position
        {
            get { return _inner.Position; }
            set { _inner.Position = value; }
        }

        public override void Flush()
        {
            _inner.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
