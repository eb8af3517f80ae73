namespace Ozeki.Common
{
    using System;

	/// <summary>
	/// Handles exceptions related to VoIP.
	/// </summary>
	public sealed class VoIPException : SDKException
	{
		/// <summary>
		/// Initializes a new instance of the VoIPException class using the given parameters.
		/// </summary>
		/// <param name="errorCode">The error code</param>
		/// <param name="message">The error message</param>
		/// <param name="innerException">Exception instance that cause the current exception</param>
		public VoIPException(int errorCode, string message, Exception innerException = null) : base(errorCode, message, innerException)
		{
		}
	}
}
