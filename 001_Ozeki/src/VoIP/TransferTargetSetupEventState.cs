using Ozeki.Media;

using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Sets up the call to a transfer target. The invite is sent from this leg's extension,
    /// carrying the transfer media.
    /// </summary>
    internal class TransferTargetSetupEventState : FailureHandlingEventState
    {
        public override CallEventStates Type
        {
            get { return CallEventStates.TransferTargetSetup; }
        }

        public TransferTargetSetupEventState(CallEventStateArgs args) : base(args)
        {
        }

        internal override void Start()
        {
            Media.MediaDescription mediaDescription = CreateTransferMediaDescription(CallParty);
            InviteArgs req = new InviteArgs(Call.Owner.ExtensionID);
            req.CallID = GeneratePBXCallID();
            req.CSeq = GeneratePBXCSeq();
            req.MediaDescription = mediaDescription;

            OtherParty.Invite.SendInitialInvite(req);
        }

        internal override void SessionModificationRequested(object sender, InviteArgs e)
        {
            OtherParty.Invite.SendReInvite(e);
        }

        internal override void OnProvisonalResponseReceived(InviteResponseArgs e)
        {
            OnChangeSessionState(SessionState.Ringing, e.StatusCode, e.ReasonPhrase);
        }

        /// <summary>
        /// A re-invite carrying the target's media is passed to the invocator, then the target's
        /// OK is acknowledged: a re-INVITE the target sends on the ACK is thus handled after the
        /// session has taken the target's media. This leg's state is not changed here.
        /// </summary>
        internal override void OnOKResponseReceived(InviteResponseArgs e)
        {
            AckArgs ack = new AckArgs();
            ack.CSeq = e.CSeq;
            ack.CallID = e.CallID;

            int cSeq = GeneratePBXCSeq();
            string callID = GeneratePBXCallID();
            InviteArgs req = new InviteArgs(OtherParty.Owner.ExtensionID);
            req.CSeq = cSeq;
            req.CallID = callID;
            req.MediaDescription = e.MediaDescription;
            InvocatorBase.OnReInviteRequested(CallParty, Call, req);
            Call.Invite.SendACK(ack);
        }
    }
}
