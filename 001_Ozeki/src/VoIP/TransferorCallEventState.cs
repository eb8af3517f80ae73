/*
 * Handles the transferor's leg during a transfer: a BYE ends the session as a hang-up by this
 * leg's party, and a re-INVITE is answered locally from the other leg's media.
 */
using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class TransferorCallEventState : FailureHandlingEventState
    {
        public override CallEventStates Type
        {
            get { return CallEventStates.Transferor; }
        }

        public TransferorCallEventState(CallEventStateArgs args) : base(args)
        {
        }

        internal override void OnByeReceived(ByeRequestArgs e)
        {
            SessionState newState = SessionState.CalleeHungUp;

            if (CallParty == CallParty.Caller)
                newState = SessionState.CallerHungUp;

            OnChangeSessionState(newState);
        }

        internal override void SessionModificationRequested(object sender, InviteArgs e)
        {
            Media.MediaDescription newMediaDescription = OtherParty.MediaDescription.Clone();
            // The reply's media is a clone of the other leg's description passed with the offer to
            // SessionDescriptionEx.Answer; the OK reuses the request's Call-ID and CSeq, and no
            // state change follows.
            SessionDescriptionEx.Answer(newMediaDescription, e.MediaDescription);

            InviteResponseArgs responseArgs = new InviteResponseArgs(OtherParty.Owner.ExtensionID, ResponseCodes.OK);
            responseArgs.CSeq = e.CSeq;
            responseArgs.CallID = e.CallID;
            responseArgs.MediaDescription = newMediaDescription;
            Call.Invite.SendResponse(responseArgs);
        }
    }
}
