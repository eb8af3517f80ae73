using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Event args for <see cref="AuthManagerUAC"/>.
    /// </summary>
    public class AuthRequestEventArgs : EventArgs
    {
        /// <summary>
        /// The original request which is to be authenticated.
        /// </summary>
        public Request OriginalRequest { get; internal set; }
        
        /// <summary>
        /// The original request with an authorization header.
        /// </summary>
        public Request AuthedRequest { get; internal set; }

        /// <summary>
        /// The response that triggered client authentication.
        /// </summary>
        public Response Response { get; internal set; }
    }
}
