/*
 * Groups streaming tuning values as plain fields: factors, thresholds, segment size, slots, retry
 * and load limits, and unzip queue bounds. As with any C# struct, every field is zero until it is
 * assigned.
 */
using System.Xml.Serialization;

namespace MelnoNo.BasicRuntime.Streaming
{
	#pragma warning disable 1591
	internal struct Parameter
	{
		public float    Ccbfactor;
		public float    Ccgfactor;
		public float    Cctfactor;
		public float    Cpcfactor;
		public int		Clearthreshold;
		public float    Downgrade;
		public int		Excess;		
		public int		MaxDownloadRetries;
		public int		Maxload;

		public int      Purgethreshold;
		
		public int		Segmentthreshold;

		public int		Segsize;
		public int		Slots;

		public float    Stretch;

		public int      MaxUnzipQueueSize;
		public int      MinUnzipQueueLengthBeforeFull;
	}
	#pragma warning restore 1591
}
