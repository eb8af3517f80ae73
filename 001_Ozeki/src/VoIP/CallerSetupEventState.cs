/*
 * Event state for the caller leg during setup. Start begins the session toward the other party,
 * and ACK and CANCEL from the caller are relayed to the callee leg.
 */
namespace Ozeki.VoIP;

internal class CallerSetupEventState : InitialCallEventState
{
    public override CallEventStates Type => CallEventStates.Setup;

    public CallerSetupEventState(CallEventStateArgs args) : base(args)
    {
    }

    internal override void Start()
    {
        SessionStarter.Start(Call, OtherParty);
    }

    internal override void OnACKReceived(AckArgs e)
    {
        OtherParty.Invite.SendACK(e);
    }

    internal override void OnCancelReceived(CancelRequestArgs e)
    {
        OtherParty.Cancel.SendCancel(e);
        // A CANCEL ends the setup, so the session becomes Cancelled right after the CANCEL is
        // relayed.
        OnChangeSessionState(SessionState.Cancelled);
    }

    /// <summary>
    /// During setup the session state is driven by the callee leg's responses, not by the caller's
    /// state changes.
    /// </summary>
    internal override void CallStateChanged(CallStateChangedArgs callState)
    {
    }
}
