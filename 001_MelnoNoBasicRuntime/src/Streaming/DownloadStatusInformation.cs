using System;

namespace MelnoNo.BasicRuntime.Streaming
{
	/// <summary>
	/// Container to give information about finished download.
	/// </summary>
	internal struct DownloadStatusInformation
	{
		/// <summary>
		/// Download time together with SegmentSize gives the throughput, for example 2 MB in 4 s is
		/// 0.5 MB/s.
		/// </summary>
		public TimeSpan Duration;
		public int SegmentSize;
	}
}
