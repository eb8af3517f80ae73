/*
 * Handles INVITE signalling for a call: starting an incoming call, sending the initial INVITE,
 * re-INVITEs, responses and ACK, with events for each step received and for completion.
 * IInviteSenderUA performs the protocol-level sends and returns the Request or Response it built.
 * IInviteUserAgentExtension lets named extensions process incoming requests together with their
 * INVITE headers.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface IInviteManager
    {
        InviteArgs IncomingInviteArgs { get; }

        event EventHandler BeginCallIndication;
        event EventHandler<InviteArgs> InitialInviteReceived;
        event EventHandler<InviteResponseArgs> InviteResponseReceived;
        event EventHandler<InviteArgs> ReInviteReceived;
        event EventHandler<AckArgs> AckReceived;
        event EventHandler InviteFinished;


        void BeginIncomingCall(UserSIPInfo info);
        bool SendInitialInvite(InviteArgs args);
        bool SendReInvite(InviteArgs args);
        bool SendResponse(InviteResponseArgs args);

        bool SendACK(AckArgs args);
    }

    public interface IInviteSenderUA
    {
        Request SendInvite(IBaseSIPCall call, InviteHeaders args);

        Request SendReInvite(IBaseSIPCall call, InviteHeaders args);
        
        void SendSIPMessage(SIPMessage message);

        Response SendResponse(IBaseSIPCall call, InviteResponseArgs args);
    }
    public interface IInviteUserAgentExtension
    {
        string Name { get; }

        IUserAgentLayer UserAgent { get; set; }

        bool ProcessRequest(Request req, InviteHeaders details);
    }
}
