/*
 * A bare exception type carrying no message or extra data.
 */
using System;

namespace MelnoNo.BasicRuntime.Exceptions
{
	public class DoubleNameException : Exception
	{
		public DoubleNameException() : base()
		{
		}
	}
}
