/*
 * Sets up the transferee's side of a transfer. The constructor chooses attended or blind from the
 * call states of both legs. Start either re-INVITEs the other party with the maintained media or
 * hands both legs to SessionStarter for a blind transfer. A 200 OK is ACKed and reported as
 * InCall, a BYE cancels the other party, and failure responses are not reported.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class TransfereeSetupEventState : FailureHandlingEventState
    {
        private TransferType _transferType;

        public TransfereeSetupEventState(CallEventStateArgs args) : base(args)
        {
            if (Call.CallState.IsInCall() && OtherParty.CallState.IsInCall())
                _transferType = TransferType.AttendedTransfer;

            // This check runs after the attended check, so if either leg is still created or in
            // setup, the transfer is treated as blind even when the first condition also held. If
            // neither condition holds, the field keeps its enum default.
            if (Call.CallState.IsInSetupCall() || Call.CallState == CallState.Created ||
                OtherParty.CallState.IsInSetupCall() || OtherParty.CallState == CallState.Created)
                _transferType = TransferType.BlindTransfer;
        }

        internal override void Start()
        {
            // For a caller party the description comes from this leg, otherwise from the other
            // party. In both cases every channel is SendReceive, or the description is null if the
            // source has none.
            Media.MediaDescription maintainedMediaDescription = CreateTransferMediaDescription(CallParty);

            if (_transferType == TransferType.AttendedTransfer) {
                int cSeq = GeneratePBXCSeq();
                string callID = GeneratePBXCallID();
                InviteArgs req = new InviteArgs(OtherParty.Owner.ExtensionID);
                req.CSeq = cSeq;
                req.CallID = callID;
                req.MediaDescription = maintainedMediaDescription;
                OtherParty.Invite.SendReInvite(req);
            }
            else if (_transferType == TransferType.BlindTransfer) {
                SessionStarter.StartBlindTransfer(Call, OtherParty, maintainedMediaDescription);
            }
        }

        internal override void OnByeReceived(ByeRequestArgs e)
        {
            // The other party is cancelled, not sent a BYE.
            OtherParty.Cancel.SendCancel();

            SessionState newState = SessionState.CalleeHungUp;

            if (CallParty == CallParty.Caller)
                newState = SessionState.CallerHungUp;

            OnChangeSessionState(newState);
        }

        internal override void OnOKResponseReceived(InviteResponseArgs e)
        {
            AckArgs ack = new AckArgs();
            ack.CSeq = e.CSeq;
            ack.CallID = e.CallID;
            Call.Invite.SendACK(ack);
            OnChangeSessionState(SessionState.InCall);
        }

        /// <summary>
        /// This overrides the base so that a failed transfer INVITE does not move the session to
        /// Error.
        /// </summary>
        internal override void OnFailureResponseReceived(InviteResponseArgs e)
        {
            //do not report error
        }
    }
}
