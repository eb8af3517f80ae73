/*
 * Sealed SDK exception for VoIP errors, with an optional inner exception.
 */
using System;

namespace Ozeki.Common {
    public sealed class VoIPException : SDKException {
        public VoIPException(int errorCode, string message, Exception innerException = null) : base(errorCode, message, innerException) { }
    }
}
