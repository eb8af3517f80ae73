/*
 * Base for call-leg states during a third-party hold, where this leg's media is answered from the
 * other leg's description rather than renegotiated end to end. Re-INVITEs on this leg are answered
 * locally, transfers on it are refused, a BYE is relayed to the other leg, and call-state changes
 * become the session's hold or hang-up states.
 */
using Ozeki.Libs.Rtp;
using Ozeki.Media;
using System;

namespace Ozeki.VoIP
{
    internal abstract class AbstractThirdPartyHoldEventState : FailureHandlingEventState
    {
        public override CallEventStates Type { get { return CallEventStates.ThirdPartyHold; } }

        protected AbstractThirdPartyHoldEventState(CallEventStateArgs args) : base(args)
        {
        }

        internal abstract override void Start();

        internal override void SessionModificationRequested(object sender, InviteArgs e)
        {
            // The answer starts as a copy of the other leg's media, so its channels and settings
            // come from there and only the direction is adjusted from the offer.
            Media.MediaDescription newMediaDescription = OtherParty.MediaDescription.Clone();

            if (e.MediaDescription != null) {
                // Channels are matched by index; channels beyond the other leg's are left out.
                for (int i = 0; i < e.MediaDescription.MediaChannels.Count && i < newMediaDescription.MediaChannels.Count; i++) {
                    Media.MediaChannelDescription channel = e.MediaDescription.MediaChannels[i];

                    // Inactive in the offer forces Inactive, and SendReceive becomes SendOnly, so
                    // a leg offering both ways is only sent to; any other mode keeps the other
                    // leg's value, e.g. an offered RecvOnly leaves that channel as the clone had
                    // it.
                    if (channel.CommunicationMode == Media.CommunicationMode.Inactive)
                        newMediaDescription.MediaChannels[i].CommunicationMode = Media.CommunicationMode.Inactive;

                    if (channel.CommunicationMode == Media.CommunicationMode.SendReceive)
                        newMediaDescription.MediaChannels[i].CommunicationMode = Media.CommunicationMode.SendOnly;
                }
            }

            InviteResponseArgs responseArgs = new InviteResponseArgs(OtherParty.Owner.ExtensionID, ResponseCodes.OK);
            responseArgs.CSeq = e.CSeq;
            // The reply carries the other leg's Call-ID and owner, with only the CSeq taken from
            // the request.
            responseArgs.CallID = OtherParty.CallID;
            responseArgs.MediaDescription = newMediaDescription;
            Call.Invite.SendResponse(responseArgs);
        }

        internal override void OnOKResponseReceived(InviteResponseArgs e)
        {
            AckArgs ack = new AckArgs();
            ack.CSeq = e.CSeq;
            ack.CallID = e.CallID;
            Call.Invite.SendACK(ack);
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
                OnChangeSessionState(SessionState.CallerHungUp);
            else
                OnChangeSessionState(SessionState.CalleeHungUp);
        }

        internal override void CallStateChanged(CallStateChangedArgs e)
        {
            if (e.State == CallState.InCall)
                OnChangeSessionState(SessionState.InCall);

            if (e.State == CallState.RemoteHeld || e.State == CallState.InactiveHeld) {
                if (CallParty == CallParty.Caller)
                    OnChangeSessionState(SessionState.CallerOnHold);
                else
                    OnChangeSessionState(SessionState.CalleeOnHold);
            }

            // LocalHeld maps the other way round from RemoteHeld: a caller leg held locally puts
            // the callee on hold, and a callee leg the caller.
            if (e.State == CallState.LocalHeld) {
                if (CallParty == CallParty.Caller)
                    OnChangeSessionState(SessionState.CalleeOnHold);
                else
                    OnChangeSessionState(SessionState.CallerOnHold);
            }
        }
    }
}
