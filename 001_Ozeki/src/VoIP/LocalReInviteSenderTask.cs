using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Sends a re-INVITE with the call's current local media description to the other side (the
    /// hold, unhold and call type tasks change the description first).
    /// </summary>
    internal class LocalReInviteSenderTask : LocalInviteSenderTask
    {
        public LocalReInviteSenderTask(IInternalLocalCall call, IByeManager byeManager, SessionInviteManager session)
            : base(call, byeManager, session)
        {
        }

        /// <summary>
        /// A re-INVITE needs an established call; otherwise the task ends at once.
        /// </summary>
        protected override bool OnStart()
        {
            if (!CallStateEx.IsInCall(Call.CallState))
            {
                OnFinished();
                return false;
            }

            var reInvite = new InviteArgs(Call.Owner.ExtensionID);
            reInvite.DialInfo = ExDialInfo.ToInternalDialInfo(Call.DialParams.DialInfo);
            reInvite.CallID = RequestID.CallID;
            reInvite.CSeq = RequestID.CSeq;
            reInvite.MediaDescription = Call.MediaSession.LocalMediaDescription;

            LogManager.LogWithCode(Call.Logger, 70033, string.Format("Sending re-INVITE. CSeq:{0}", reInvite.CSeq));

            OfferAnswerState = new OutgoingInviteOfferAnswerState();
            OfferAnswerState.Invite(reInvite.MediaDescription, Call.CallState);
            Session.OnRequestReceived(reInvite);
            return true;
        }
    }
}
