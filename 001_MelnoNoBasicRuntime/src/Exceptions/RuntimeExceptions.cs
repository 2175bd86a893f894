/*
 * Exception types for model problems: two carry only a message, and ModelVersionException carries
 * expected and found version strings that only this assembly can set.
 */
using System;

namespace MelnoNo.BasicRuntime.Exceptions
{
	public class ModelEmptyException : Exception
	{
		public ModelEmptyException(string msg) : base(msg)
		{
		}
	}

	public class ModelExpiredException : Exception
	{
		public ModelExpiredException(string msg) : base(msg)
		{
		}
	}

	public class ModelVersionException : Exception
	{
		public string ExpectedVersion { get; internal set; }
		public string FoundVersion { get; internal set; }

		public ModelVersionException() : base()
		{
		}
	}
}
