using System;
using System.IO;

namespace MelnoNo.BasicRuntime.Serialization
{
	/// <summary>
	/// A buffer which allows direct access to its BinaryReader
	/// </summary>
	internal class BinaryBuffer : IDisposable
	{
		private BinaryReader _readerBinary;
		private Stream _streamFile;

		public BinaryBuffer(string strFileName)
		{
			_streamFile = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			_readerBinary = new BinaryReader(_streamFile);
		}

		/// <summary>
		/// This takes ownership of the stream; Dispose closes it.
		/// </summary>
		public BinaryBuffer(Stream stream)
		{
			_streamFile = stream;
			_readerBinary = new BinaryReader(_streamFile);
		}

		public void Dispose()
		{
			if (_readerBinary != null)
			{
				// Closing the reader also closes its stream. Closing the stream again below has no
				// further effect.
				_readerBinary.Close();
				_readerBinary = null;
			}
			if (_streamFile != null)
			{
				_streamFile.Close();
				_streamFile.Dispose();
				_streamFile = null;
			}
		}

		/// <summary>
		/// Copies the buffer contents into a byte array.
		/// </summary>
		/// <param name="lOffset">Offset of values to be copied.</param>
		/// <param name="arrDest">Destination array for values.</param>
		public void CopyToBuffer(long lOffset, byte[] arrDest)
		{
			_readerBinary.BaseStream.Position = lOffset;
			// ReadBytes returns fewer bytes near the end of the stream. Only the start of arrDest
			// is then overwritten, and the rest keeps its old contents.
			_readerBinary.ReadBytes(arrDest.Length).CopyTo(arrDest, 0);
		}
	}
}
