/*
 * Answers a re-INVITE on an established call straight away with 200 OK, with no user decision,
 * after refreshing the other party's identity.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class LocalReInviteReceiverTask : LocalInviteReceiverTask
    {
        public LocalReInviteReceiverTask(IInternalLocalCall call, IByeManager byeManager, SessionInviteManager session, InviteArgs args) : 
            base (call, byeManager, session, args)
        {
        }

        protected override bool OnStart()
        {
            LogManager.LogWithCode(Call.Logger, 70033, string.Format("Sending re-INVITE. CSeq:{0}, UserID:{1}", InviteArgs.CSeq, InviteArgs.UserID));

            // The other party is replaced only when one is already known and the re-INVITE's
            // caller ID does not match it by PartiallyEquals.
            if (Call.OtherParty != null && !Call.OtherParty.PartiallyEquals(InviteArgs.CallerID))
            {
                Call.SetOtherParty(InviteArgs.CallerID);
            }

            OfferAnswerState = new IncomingInviteOfferAnswerState();
            OfferAnswerState.Invite(InviteArgs.MediaDescription, Call.CallState);

            Answer(InviteArgs, ResponseCodes.OK);

            return true;
        }



    }
}
