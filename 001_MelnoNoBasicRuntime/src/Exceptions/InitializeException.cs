using System;

namespace MelnoNo.BasicRuntime.Exceptions
{
  	/// <summary>
	/// Exception class for initialization exceptions.
	/// </summary>
	public class InitializeException : ApplicationException
	{
		/// <summary>
		/// Default ctor.
		/// </summary>
		public InitializeException()
		{}

		/// <summary>
		/// Ctor with message indicating the error occoured.
		/// </summary>
		/// <param name="strMessage">Message indicating the error occoured</param>
		public InitializeException(string strMessage) : base(strMessage)
		{}
		
		/// <summary>
		/// Ctor with message and inner exception which caused the throw of this exception.
		/// </summary>
		/// <param name="strMessage">Message indicating the error occoured</param>
		/// <param name="exInner">Inner exception which caused the throw of this exception</param>
		public InitializeException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{}

	} // end of InitializeException
}
