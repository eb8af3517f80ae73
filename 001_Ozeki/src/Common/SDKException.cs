using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Base of the library's exceptions; carries a numeric error code (10000s VoIP, 20000s media,
    /// 30000s licence).
    /// </summary>
    public abstract class SDKException : Exception
    {
        public int ErrorCode { get; private set; }

        protected SDKException(int errorCode, string message, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
