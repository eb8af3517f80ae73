/*
 * Re-INVITE task that toggles hold. A call in LocalHeld or InactiveHeld gets an unhold offer, and
 * any other call in a call gets a hold offer. The base OnStart then sends it. A call that is not
 * in a call finishes without sending anything.
 */
namespace Ozeki.VoIP
{
    internal class LocalToggleHoldSenderTask : LocalReInviteSenderTask
    {
        public LocalToggleHoldSenderTask(IInternalLocalCall call, IByeManager byeManager, SessionInviteManager session)
            : base(call, byeManager, session)
        {

        }

        protected override bool OnStart()
        {
            if (CallStateEx.IsInCall(Call.CallState) == false)
            {
                OnFinished();
                return false;
            }
            if (Call.CallState == CallState.LocalHeld || Call.CallState == CallState.InactiveHeld)
            {
                Call.MediaSession.LocalOfferUnhold();
                return base.OnStart();
            }
            Call.MediaSession.LocalOfferHold();
            return base.OnStart();
        }

    }
}
