/*
 * Runs the third-party-hold phase of a call session, relaying signalling between this leg and the
 * other party. When the held side requests a media change, the other party's media description is
 * cloned and adjusted per channel, then returned in a 200 OK. Transfers are refused with 403. A
 * BYE is forwarded to the other party before the hang-up is recorded. Call state changes are
 * mapped to session states.
 */
using Ozeki.Media;

namespace Ozeki.VoIP;

internal abstract class AbstractThirdPartyHoldEventState : FailureHandlingEventState
{
    internal abstract override void Start();
    public override CallEventStates Type => CallEventStates.ThirdPartyHold;

    protected AbstractThirdPartyHoldEventState(CallEventStateArgs args) : base(args)
    {
    }

    internal override void SessionModificationRequested(object sender, InviteArgs e)
    {
        // Cloning leaves the other party's stored description unchanged while the channel modes
        // are rewritten for the answer.
        MediaDescription mdesc = MediaDescriptionEx.Clone(OtherParty.MediaDescription);
        if (e.MediaDescription != null)
        {
            // Only indices present in both descriptions are adjusted; extra channels on either
            // side keep their cloned mode.
            for (int i = 0; i < e.MediaDescription.MediaChannels.Count && i < mdesc.MediaChannels.Count; i++)
            {
                MediaChannelDescription channel = e.MediaDescription.MediaChannels[i];
                if (channel.CommunicationMode == CommunicationMode.Inactive)
                {
                    mdesc.MediaChannels[i].CommunicationMode = CommunicationMode.Inactive;
                }

                if (channel.CommunicationMode == CommunicationMode.SendReceive)
                {
                    // Example: a request with send-receive on channel 0 is answered with
                    // send-only, so the answer never grants two-way media during hold.
                    mdesc.MediaChannels[i].CommunicationMode = CommunicationMode.SendOnly;
                }
            }
        }

        // The request's CSeq is echoed so the OK matches the re-INVITE it answers, while the call
        // ID comes from the other party.
        var response = new InviteResponseArgs(OtherParty.Owner.ExtensionID, ResponseCodes.OK)
        {
            CSeq = e.CSeq,
            CallID = OtherParty.CallID,
            MediaDescription = mdesc
        };

        Call.Invite.SendResponse(response);
    }

    internal override void OnOKResponseReceived(InviteResponseArgs e)
    {
        var ackArgs = new AckArgs()
        {
            CSeq = e.CSeq,
            CallID = e.CallID
        };
        Call.Invite.SendACK(ackArgs);
    }

    internal override void OnBlindTransferRequest(object sender, BlindTransferArgs e)
    {
        Call.Transfer.RejectTransfer(403);
    }

    internal override void OnAttendedTransferRequest(object sender, AttendedTransferArgs e)
    {
        Call.Transfer.RejectTransfer(403);
    }

    internal override void OnByeReceived(ByeRequestArgs e)
    {
        OtherParty.Bye.SendBye(e);
        if (CallParty == CallParty.Caller)
        {
            OnChangeSessionState(SessionState.CallerHungUp);
        }
        else
        {
            OnChangeSessionState(SessionState.CalleeHungUp);
        }
    }
    
    internal override void CallStateChanged(CallStateChangedArgs e)
    {
        if (e.State == CallState.InCall)
        {
            OnChangeSessionState(SessionState.InCall);
        }

        if (e.State == CallState.RemoteHeld || e.State == CallState.InactiveHeld)
        {
            if (CallParty == CallParty.Caller)
            {
                OnChangeSessionState(SessionState.CallerOnHold);
            }
            else
            {
                OnChangeSessionState(SessionState.CalleeOnHold);
            }
        }
        
        // Local hold names the opposite party to the remote-hold case above.
        if (e.State == CallState.LocalHeld)
        {
            if (CallParty == CallParty.Caller)
            {
                OnChangeSessionState(SessionState.CalleeOnHold);  
            }
            else
            {
                OnChangeSessionState(SessionState.CallerOnHold);
            }

        }
    }
}
