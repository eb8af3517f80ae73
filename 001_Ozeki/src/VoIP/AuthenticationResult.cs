/*
 * Carries an authentication verdict as event data: an accepted flag with an optional reason phrase
 * and warning message. The one-argument constructor leaves the reason phrase null.
 */
using System;

namespace Ozeki.VoIP
{
    public class AuthenticationResult : EventArgs
    {
        public bool AuthenticationAccepted { get; set; }

        public string ReasonPhrase { get; set; }

        public string WarningMessage { get; set; }

        public AuthenticationResult() { }

        public AuthenticationResult(bool accepted)
            : this(accepted, null) { }

        public AuthenticationResult(bool accepted, string reasonPhrase)
        {
            AuthenticationAccepted = accepted;
            ReasonPhrase = reasonPhrase;
        }
    }
}
