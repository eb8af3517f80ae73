using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Media error carrying a code from the 20000 range.
    /// </summary>
    public sealed class MediaException : SDKException
    {
        public MediaException(int errorCode, string message, Exception innerException = null) : base(errorCode, message, innerException) { }
    }
}
