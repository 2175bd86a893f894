/*
 * Exception for streaming failures that carries an ErrorStatus. Only the three-argument
 * constructor sets it; the others report Unknown.
 */
using System;

namespace MelnoNo.BasicRuntime.Exceptions
{
	public class StreamingException : Exception
	{
		#region Enums

		/// <summary>
		/// NetworkError shares the value of ConnectionError, so the two compare equal.
		/// </summary>
		public enum ErrorStatus
		{
			TimeOut, ModelOutOfSync,
			Unknown, AuthenticationFailed, ConnectionError, CcfError, CcmError, FileNotFound,
			// the name that the desktop viewer uses (p002)
			NetworkError = ConnectionError
		}

		#endregion

		#region Properties

		public ErrorStatus Status { get; private set; }

		#endregion

		#region Constructors

		internal StreamingException() : base()
		{
			this.Status = ErrorStatus.Unknown;
		}
		internal StreamingException(string message) : base(message)
		{
			this.Status = ErrorStatus.Unknown;
		}
		internal StreamingException(string message, Exception innerException, ErrorStatus status) : base(message, innerException)
		{
			this.Status = status;
		}

		#endregion
	}
}
