using Ozeki.Media;
using System;

namespace Ozeki.VoIP
{
    /// <summary>Manages sending and receiving call-related INVITE messages.</summary>
    public interface IInviteManager
    {
        /// <summary>Raised when the INVITE request in an incoming SIP call is received.</summary>
        event EventHandler BeginCallIndication;

        /// <summary>Raised when the INVITE request in an incoming call is received.</summary>
        event EventHandler<InviteArgs> InitialInviteReceived;

        /// <summary>Raised when a response to an outgoing INVITE is received.</summary>
        event EventHandler<InviteResponseArgs> InviteResponseReceived;

        /// <summary>Raised when an INVITE request is received as part of a SIP call.</summary>
        event EventHandler<InviteArgs> ReInviteReceived;

        /// <summary>Raised when an ACK is received.</summary>
        event EventHandler<AckArgs> AckReceived;

        /// <summary>Begins the incoming SIP call.</summary>
        void BeginIncomingCall(UserSIPInfo info);

        /// <summary>Sends the initial INVITE of the call.</summary>
        bool SendInitialInvite(InviteArgs args);
        /// <summary>Sends an INVITE as part of the call.</summary>
        bool SendReInvite(InviteArgs args);
        /// <summary>Sends a response to an incoming INVITE.</summary>
        bool SendResponse(InviteResponseArgs args);
        /// <summary>Sends an ACK as a response to an incoming INVITE.</summary>
        bool SendACK(AckArgs args);
    }
}
