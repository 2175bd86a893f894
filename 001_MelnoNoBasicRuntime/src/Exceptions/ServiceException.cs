using System;

namespace MelnoNo.BasicRuntime.Exceptions
{
	/// <summary>
	/// Exception class to handle exceptions while using services.
	/// </summary>
	public class ServiceException : ApplicationException
	{
		/// <summary>
		/// Default ctor.
		/// </summary>
		public ServiceException()
		{}

		/// <summary>
		/// Ctor with message indicating the error occoured.
		/// </summary>
		/// <param name="strMessage">Message indicating the error occoured</param>
		public ServiceException(string strMessage) : base(strMessage)
		{}
		
		/// <summary>
		/// Ctor with message and inner exception which caused the throw of this exception.
		/// </summary>
		/// <param name="strMessage">Message indicating the error occoured</param>
		/// <param name="exInner">Inner exception which caused the throw of this exception</param>
		public ServiceException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{}

	} // end of ServiceException
}
