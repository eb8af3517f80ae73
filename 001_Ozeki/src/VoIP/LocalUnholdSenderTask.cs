/*
 * Re-INVITE task that offers unhold. It runs when the call is LocalHeld or InactiveHeld. It also
 * runs when the call is Transferring and its previous state was one of those two, as for a
 * transfer recipient. In any other state the task finishes without sending.
 */
namespace Ozeki.VoIP
{
    internal class LocalUnholdSenderTask : LocalReInviteSenderTask
    {
        public LocalUnholdSenderTask(IInternalLocalCall call, IByeManager byeManager, SessionInviteManager session)
            : base(call, byeManager, session)
        {

        }

        protected override bool OnStart()
        {
            if (Call.CallState != CallState.LocalHeld && Call.CallState != CallState.InactiveHeld)
            {
                // Transfer recipients are still sending invite in transferring state
                if (Call.CallState != CallState.Transferring)
                {
                    OnFinished();
                    return false;
                }
                // A call that reached Transferring from a state other than held has nothing to
                // unhold.
                if (Call.CallStateManager.PrevState != CallState.LocalHeld && Call.CallStateManager.PrevState != CallState.InactiveHeld)
                {
                    OnFinished();
                    return false;
                }
            }
            Call.MediaSession.LocalOfferUnhold();
            return base.OnStart();
        }
    }
}
