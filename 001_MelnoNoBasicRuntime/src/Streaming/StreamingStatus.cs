/*
 * Lists the outcomes a streaming download ends in, from success to specific failure kinds.
 */
namespace MelnoNo.BasicRuntime.Streaming
{
	#pragma warning disable 1591
	internal enum StreamingStatus
	{
		Aborted,
		Success,
		Timeout,
		ReadError,
		ConnectionError,
		Unknown,
		UnzipError,
		WebError,
		UnknownFilesize,
		FileNotFound
	}  
	#pragma warning restore 1591
}
