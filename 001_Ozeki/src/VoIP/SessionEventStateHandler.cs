/*
 * Holds one event state for each leg, caller and callee, and replaces them as the peer-to-peer
 * session moves between phases. It is also the invocator given to every state through
 * CallEventStateArgs, so the states report session changes, transfers, re-INVITEs and messages
 * back through it to the upper session. The constructor builds mirrored args for the two legs and
 * neutral initial states, then applies the starting phase. ChangeStates picks a state pair for
 * each phase under the shared lock, and Start runs the Start of whichever leg StartWith names.
 */
using System;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP;

internal class SessionEventStateHandler : ICallEventInvocatorBase
{
    /// <summary>
    /// The caller args treat Caller as the call and Callee as the other party; _calleeArgs reverses
    /// the two.
    /// </summary>
    private CallEventStateArgs _callerArgs;
    private CallEventStateArgs _calleeArgs;
    private readonly bool _sendErrorResponse;

    protected IUpperSession Session { get; private set; }
    protected ISessionCall Caller { get; private set; }
    protected ISessionCall Callee { get; private set; }
    protected CallParty StartWith { get; private set; }
    protected ILog _logger;
    internal InitialCallEventState CallerState { get; private set; }
    internal InitialCallEventState CalleeState { get; private set; }
    /// <summary>
    /// The same lock object is passed in by the owning session, so phase changes cannot interleave
    /// with session state changes.
    /// </summary>
    protected object Sync { get; private set; }
    public P2PEventStates State { get; private set; }

    public SessionEventStateHandler(IUpperSession session, ISessionCall caller, ISessionCall callee, bool sendErrorResponse,
        object sync, P2PEventStates state, CallParty startWith)
    {
        Caller = caller;
        Callee = callee;
        Session = session;
        _sendErrorResponse = sendErrorResponse;
        StartWith = startWith;
        _logger = LogManager.GetLogger($"PBX.Session.{session.SessionID}.{SubSessionType.P2P}");
        _callerArgs = new CallEventStateArgs(Caller, Callee, true, this);
        _calleeArgs = new CallEventStateArgs(Callee, Caller, false, this);
        Sync = sync;
        CallerState = new InitialCallEventState(_callerArgs);
        // Both legs begin in the initial state, so the Setup check in ChangeStates passes on first
        // use.
        CalleeState = new InitialCallEventState(_calleeArgs);

        // The starting phase is applied only after every field is set, because the state factories
        // read the args and the error flag.
        ChangeStates(state);
    }

    public virtual void OnRedirected(RedirectionInfo redirectionInfo)
    {
        Session.OnRedirected(redirectionInfo);
    }

    public virtual void OnChangeSessionState(CallParty callParty, SessionState newState, int statusCode = 0, string reasonPhrase = null)
    {
        // A hold on both legs overrides the requested state. Both RemoteHeld or InactiveHeld gives
        // OnHold, and both InactiveHeld gives OnHoldInactive. For example, caller RemoteHeld with
        // callee InactiveHeld gives OnHold.
        if (Caller.CallState == CallState.RemoteHeld || Caller.CallState == CallState.InactiveHeld)
        {
            if (Callee.CallState == CallState.RemoteHeld || Callee.CallState == CallState.InactiveHeld)
            {
                newState = SessionState.OnHold;
            }
        }

        if (Caller.CallState == CallState.InactiveHeld && Callee.CallState == CallState.InactiveHeld)
        {
            newState = SessionState.OnHoldInactive;
        }

        Session.SetSessionState(newState, statusCode, reasonPhrase);
    }

    public virtual void OnAttendedTransferRequest(ISessionCall transferor, ISessionCall transferee, ISessionCall target)
    {
        // The attended transfer is passed on with CallParty.All as the party.
        Session.OnAttendedTransferRequested(transferor, transferee, target, CallParty.All);
    }

    public virtual void OnBlindTransferRequest(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
    {
        Session.OnBlindTransferRequested(transferor, transferee, target);
    }

    public virtual void OnReInviteRequested(CallParty callParty, ISessionCall call, InviteArgs args)
    {
        Session.OnReInviteRequested(callParty, call, args, false);
    }

    public virtual void OnMessageSent(Message e)
    {
        Session.OnMessageSent(e);
    }
    
    public void ChangeStates(P2PEventStates state)
    {
        lock (Sync)
        {
            State = state;
            switch (state)
            {
                case P2PEventStates.Setup:
                    // Setup replaces only states that are still initial, so re-entering Setup does
                    // not reset legs that have already moved on.
                    if (CallerState.Type == CallEventStates.Initial &&
                        CalleeState.Type == CallEventStates.Initial)
                    {
                        SetCallerState(CallEventStates.Setup);
                        SetCalleeState(CallEventStates.Setup);
                    }

                    break;

                // In a transfer setup the caller acts as transferee and the callee as transfer
                // target.
                case P2PEventStates.TransferSetup:
                    SetCallerState(CallEventStates.TransfereeSetup);
                    SetCalleeState(CallEventStates.TransferTargetSetup);
                    break;

                case P2PEventStates.InCall:
                    // Existing InCall or ThirdPartyHold states are kept, so re-entering InCall
                    // does not replace a live hold state with a fresh one.
                    if (
                        CallerState.Type != CallEventStates.InCall && 
                        CallerState.Type != CallEventStates.ThirdPartyHold
                        )
                    {
                        SetCallerState(CallEventStates.InCall);
                    }

                    if (CalleeState.Type != CallEventStates.InCall && CallerState.Type != CallEventStates.ThirdPartyHold)
                    {
                        SetCalleeState(CallEventStates.InCall);
                    }

                    break;

                case P2PEventStates.Transfer:

                    // The roles come from the session's current Transfer. Without one, this phase
                    // leaves both states as they are.
                    if (Session.Transfer != null)
                    {
                        if (Session.Transfer.Transferor.Equals(Caller))
                        {
                            SetCallerState(CallEventStates.Transferor);
                            SetCalleeState(CallEventStates.Transferee);
                        }
                        else
                        {
                            SetCallerState(CallEventStates.Transferee);
                            SetCalleeState(CallEventStates.Transferor);
                        }
                    }

                    break;

                case P2PEventStates.PBXReInvite:
                    SetCallerState(CallEventStates.PBXReInvite);
                    SetCalleeState(CallEventStates.PBXReInvite);
                    break;

                case P2PEventStates.ThirdPartyHold:
                    SetCallerState(CallEventStates.ThirdPartyHold);
                    SetCalleeState(CallEventStates.ThirdPartyHold);
                    break;

                case P2PEventStates.ThirdPartyUnhold:
                    SetCallerState(CallEventStates.ThirdPartyUnhold);
                    SetCalleeState(CallEventStates.ThirdPartyUnhold);
                    break;
            }
        }
    }

    /// <summary>
    /// Replaces the caller's state without taking the lock. ChangeStates calls it while holding
    /// Sync.
    /// </summary>
    public void SetCallerState(CallEventStates state)
    {
        CallerState = CreateCallerState(state);
    }

    /// <summary>
    /// Returns a new caller-side state for each call. TransferTargetSetup and any other value
    /// without a case fall back to an initial state.
    /// </summary>
    public InitialCallEventState CreateCallerState(CallEventStates state)
    {
        LogManager.LogWithCode(_logger, 85069, ["caller", state]);
        switch (state)
        {
            case CallEventStates.Setup:
                return new CallerSetupEventState(_callerArgs);

            case CallEventStates.InCall:
                return new InCallEventState(_callerArgs);

            case CallEventStates.Transferor:
                return new TransferorCallEventState(_callerArgs);

            case CallEventStates.Transferee:
                return new TransfereeCallEventState(_callerArgs);

            case CallEventStates.TransfereeSetup:
                return new TransfereeSetupEventState(_callerArgs);

            case CallEventStates.ThirdPartyHold:
                return new ThirdPartyHoldEventState(_callerArgs);

            case CallEventStates.ThirdPartyUnhold:
                return new ThirdPartyUnholdEventState(_callerArgs);

            case CallEventStates.PBXReInvite:
                // The boolean given to PBXReInviteEventState is false for the caller and true for
                // the callee.
                return new PBXReInviteEventState(_callerArgs, false);

            default:
                return new InitialCallEventState(_callerArgs);
        }
    }

    public void SetCalleeState(CallEventStates state)
    {
        CalleeState = CreateCalleeState(state);
    }

    /// <summary>
    /// Mirrors the caller factory, but the callee's Setup state gets _sendErrorResponse, and
    /// TransferTargetSetup is handled only on this side.
    /// </summary>
    public InitialCallEventState CreateCalleeState(CallEventStates state)
    {
        LogManager.LogWithCode(_logger, 85069, ["callee", state]);
        
        switch (state)
        {
            case CallEventStates.Setup:
                return new CalleeSetupEventState(_calleeArgs, _sendErrorResponse);

            case CallEventStates.InCall:
                return new InCallEventState(_calleeArgs);

            case CallEventStates.Transferor:
                return new TransferorCallEventState(_calleeArgs);

            case CallEventStates.Transferee:
                return new TransfereeCallEventState(_calleeArgs);

            case CallEventStates.TransfereeSetup:
                return new TransfereeSetupEventState(_calleeArgs);

            case CallEventStates.TransferTargetSetup:
                return new TransferTargetSetupEventState(_calleeArgs);

            case CallEventStates.ThirdPartyHold:
                return new ThirdPartyHoldEventState(_calleeArgs);

            case CallEventStates.ThirdPartyUnhold:
                return new ThirdPartyUnholdEventState(_calleeArgs);

            case CallEventStates.PBXReInvite:
                return new PBXReInviteEventState(_calleeArgs, true);

            default:
                return new InitialCallEventState(_calleeArgs);
        }
    }

    /// <summary>
    /// Only one leg is started: the leg named by StartWith, or the callee for any other value.
    /// </summary>
    internal virtual void Start()
    {
        if (StartWith == CallParty.Caller)
        {
            CallerState.Start();
        }
        else
        {
            CalleeState.Start();
        }
    }
}
