/*
 * Event state for the callee leg while the call is being set up. It relays the callee's INVITE
 * responses to the caller leg and updates the session state. The _sendErrorResponse flag decides
 * whether failure responses are also relayed before the session is marked as failed.
 */
namespace Ozeki.VoIP;

internal class CalleeSetupEventState : FailureHandlingEventState
{
    private readonly bool _sendErrorResponse;
    public override CallEventStates Type => CallEventStates.Setup;

    public CalleeSetupEventState(CallEventStateArgs args, bool sendError) : base(args)
    {
        _sendErrorResponse = sendError;
    }

    internal override void OnProvisonalResponseReceived(InviteResponseArgs e)
    {
        OtherParty.Invite.SendResponse(e);
        // Every provisional response, such as 180, moves the session to Ringing and carries its
        // status code and reason phrase.
        OnChangeSessionState(SessionState.Ringing, e.StatusCode, e.ReasonPhrase);
    }

    internal override void OnOKResponseReceived(InviteResponseArgs e)
    {
        OtherParty.Invite.SendResponse(e);
    }

    internal override void OnFailureResponseReceived(InviteResponseArgs e)
    {
        if (_sendErrorResponse)
        {
            OtherParty.Invite.SendResponse(e);
        }
        // The session is moved to Error whether or not the response was relayed.
        base.OnFailureResponseReceived(e);
    }

    internal override void CallStateChanged(CallStateChangedArgs e)
    {
        // Only InCall is handled here; every state change is still passed on to the base handler.
        if (e.State == CallState.InCall)
        {
            OnChangeSessionState(SessionState.InCall);
        }
        base.CallStateChanged(e);
    }
}
