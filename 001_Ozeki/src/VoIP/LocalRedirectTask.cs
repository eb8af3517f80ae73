/*
 * INVITE task that dials a redirect target. It builds an initial INVITE to the target's user name
 * and address, starts a new outgoing offer/answer state from the call's current state and passes
 * the request to the session. The base class handles the responses.
 */
namespace Ozeki.VoIP
{
    internal class LocalRedirectTask : LocalInviteSenderTask
    {
        private SIPAddress _target;

        public LocalRedirectTask(IInternalLocalCall call, IByeManager byeManager, SessionInviteManager session, SIPAddress target) : base(call, byeManager, session)
        {
            _target = target;
        }

        protected override bool OnStart()
        {
            var inv = CreateInitialInviteArgs(_target.UserName, _target);
            OfferAnswerState = new OutgoingInviteOfferAnswerState();
            OfferAnswerState.Invite(inv.MediaDescription, Call.CallState);
            Session.OnInitialInviteReceived(inv);
            return true;
        }
    }
}
