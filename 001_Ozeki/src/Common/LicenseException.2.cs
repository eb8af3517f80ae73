/*
 * Exception for licensing failures, carrying a numeric error code and a message.
 */
namespace Ozeki.Common
{
	public class LicenseException : SDKException
	{
		public LicenseException(int errorCode, string message) : base(errorCode, message)
		{
		}
	}
}
