using System;

namespace MelnoNo.BasicRuntime.Exceptions
{
	/// <summary>
	/// Exception class to handle general runtime exceptions.
	/// </summary>
	public class RuntimeException : ApplicationException
	{
		/// <summary>
		/// Default ctor.
		/// </summary>
		public RuntimeException()
		{}

		/// <summary>
		/// Ctor with message indicating the error occoured.
		/// </summary>
		/// <param name="strMessage">Message indicating the error occoured</param>
		public RuntimeException(string strMessage) : base(strMessage)
		{}
		
		/// <summary>
		/// Ctor with message and inner exception which caused the throw of this exception.
		/// </summary>
		/// <param name="strMessage">Message indicating the error occoured</param>
		/// <param name="exInner">Inner exception which caused the throw of this exception</param>
		public RuntimeException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{}

	} // end of RuntimeException
}
