/*
 * Starts a re-INVITE that puts the remote party on hold, after the local media offer has been
 * marked as held.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class LocalHoldSenderTask : LocalReInviteSenderTask
    {
        public LocalHoldSenderTask(IInternalLocalCall call, IByeManager byeManager, SessionInviteManager session) 
            : base(call, byeManager, session)
        {
        }

        protected override bool OnStart()
        {
            // Hold is offered only from InCall or RemoteHeld; any other state finishes the task
            // without sending anything.
            if (Call.CallState != CallState.InCall && Call.CallState != CallState.RemoteHeld)
            {
                OnFinished();
                return false;
            }

            Call.MediaSession.LocalOfferHold();

            return base.OnStart();
        }
    }
}
