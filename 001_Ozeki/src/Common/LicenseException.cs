/*
 * SDK exception for license errors that always passes a null inner exception.
 */
namespace Ozeki.Common {
    public class LicenseException : SDKException {
        public LicenseException(int errorCode, string message) : base(errorCode, message, null) { }
    }
}
