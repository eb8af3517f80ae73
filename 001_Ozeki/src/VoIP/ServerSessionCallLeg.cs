/*
 * Connects the SIP events of one call leg to the event state currently active for that leg. Each
 * handler logs the event and passes it to _eventState, which SetState replaces as the session
 * moves between phases. _eventState starts as null, so SetState must be called before the leg's
 * events are subscribed. INVITE responses are sorted by status class, and some events, such as
 * re-INVITE, INFO and message responses and transfer responses, are not passed to the state.
 */
using Ozeki.Common;

namespace Ozeki.VoIP;

internal class ServerSessionCallLeg : AbstractCallLeg
{
    private ILog _logger;
    /// <summary>
    /// Owned by the session's event handler, which swaps it through SetState on each phase change.
    /// </summary>
    private InitialCallEventState _eventState = null;

    public ServerSessionCallLeg(string sessionID, CallParty callParty, ISessionCall call, ISessionCall other)
        : base(call, other)
    {
        // Each leg gets its own logger, named by session ID, sub-session type and side.
        _logger = LogManager.GetLogger($"PBX.Session.{sessionID}.{SubSessionType.P2P}.{callParty}");
    }
    protected override void SubscribeToEvents()
    {
        base.SubscribeToEvents();
        // Call state changes are subscribed here in addition to the base subscriptions, so the
        // state sees hold and connect changes as well as SIP messages.
        Call.InternalCallStateChanged+= Call_CallStateChanged;
    }

    public override void UnsubscribeFromEvents()
    {
        base.UnsubscribeFromEvents();
        Call.InternalCallStateChanged-= Call_CallStateChanged;
    }

    protected override void Call_InitialInviteReceived(object sender, InviteArgs e)
    {
        LogEnterMethod("Initial INVITE received.");
        _eventState.OnInitialInviteReceived(e);
        LogExitMethod("In-dialog OK received.");
    }


    protected override void Call_CancelReceived(object sender, CancelRequestArgs e)
    {
        LogEnterMethod("CANCEL received.");
        _eventState.OnCancelReceived(e);
        LogExitMethod("CANCEL received.");
    }


    protected override void Call_AckReceived(object sender, AckArgs e)
    {
        LogEnterMethod("ACK received.");
        _eventState.OnACKReceived(e);
        LogExitMethod("ACK received.");
    }


    protected override void Call_InviteResponseReceived(object sender, InviteResponseArgs e)
    {
        LogEnterMethod($"Response {e.StatusCode} received.");

        // Sorted by status class. For example, 180 is provisional, 200 is OK, 302 is a
        // redirection, and 486, like any code of 400 or above, is a failure.
        if (e.StatusCode < 200)
        {
            _eventState.OnProvisonalResponseReceived(e);
            return;
        }

        if (e.StatusCode < 300)
        {
            _eventState.OnOKResponseReceived(e);
            return;
        }

        if (e.StatusCode < 400)
        {
            _eventState.OnRedirectionResponseReceived(e);
            return;
        }

        _eventState.OnFailureResponseReceived(e);

        LogExitMethod($"Response {e.StatusCode} received.");
    }


    /// <summary>
    /// The re-INVITE is only logged here and is not passed to the event state.
    /// </summary>
    protected override void Call_ReInviteReceived(object sender, InviteArgs e)
    {
        LogEnterMethod("Re-INVITE received.");
        LogExitMethod("Re-INVITE received.");
    }

    protected override void Call_ByeReceived(object sender, ByeRequestArgs e)
    {
        LogEnterMethod("BYE received.");
        _eventState.OnByeReceived(e);
        LogExitMethod("BYE received.");
    }


    protected override void Call_InfoReceived(object sender, InfoRequestArgs e)
    {
        LogEnterMethod("INFO received.");
        _eventState.OnInfoReceived(sender, e);
        LogExitMethod("INFO received.");
    }

    protected override void Call_InfoResponseReceived(object sender, SIPInfoResponse e)
    {
    }

    protected override void Call_MessageReceived(object sender, InstantMessage e)
    {
        LogEnterMethod("MESSAGE received");
        _eventState.OnMessageReceived(sender, e);
        LogExitMethod("MESSAGE received");
    }

    protected override void Call_MessageResponseReceived(object sender, SIPInstantMessageResult e)
    {
    }

    protected override void Call_BlindTransferRequested(object sender, BlindTransferArgs e)
    {
        LogEnterMethod("Blind transfer request received.");
        _eventState.OnBlindTransferRequest(sender, e);
        LogExitMethod("Blind transfer request received.");
    }

    protected override void Call_AttendedTransferRequested(object sender, AttendedTransferArgs e)
    {
        LogEnterMethod("Attended transfer request received.");
        // A request without a target cannot be carried out, so it is refused with 403 before the
        // state sees it.
        if (e.Target == null)
        {
            Call.Transfer.RejectTransfer(403);

            LogExitMethod("Attended transfer request received.");
            return;
        }
        _eventState.OnAttendedTransferRequest(sender, e);
        LogExitMethod("Attended transfer request received.");
    }

    protected override void Call_TransferResponseReceived(object sender, TransferResponseArgs e)
    {
    }

    protected override void Call_TransferStateChanged(object sender, TransferStateChangedEventArgs e)
    {
    }

    /// <summary>
    /// Replaces the state that receives all later events from this leg.
    /// </summary>
    public void SetState(InitialCallEventState state)
    {
        _eventState = state;
    }

    private void Call_CallStateChanged(object sender, CallStateChangedArgs e)
    {
        _eventState.CallStateChanged(e);
    }
    
    protected void LogEnterMethod(string message)
    {
        LogManager.LogWithCode(_logger, 85052, [message]);
    }

    protected void LogExitMethod(string message)
    {
        LogManager.LogWithCode(_logger, 85053, [message]);
    }
}
