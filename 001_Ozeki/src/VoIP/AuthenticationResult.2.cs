using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Outcome of an authentication check, raised as event data.
    /// </summary>
    public class AuthenticationResult : EventArgs
    {
        public bool AuthenticationAccepted { get; set; }
        /// <summary>
        /// If $AuthenticationAccepted is false this property stores the rejection reason phrase. 
        /// If the value of this field is null, then the authentication module uses the default one.
        /// </summary>
        public string ReasonPhrase { get; set; }

        public string WarningMessage { get; set; }

        public AuthenticationResult()
        {

        }

        public AuthenticationResult(bool accepted)
            : this(accepted, null)
        {

        }

        /// <summary>
        /// A null reason phrase lets the authentication module use its default.
        /// </summary>
        public AuthenticationResult(bool accepted, string reasonPhrase)
        {
            AuthenticationAccepted = accepted;
            ReasonPhrase = reasonPhrase;
        }        
    }
}
