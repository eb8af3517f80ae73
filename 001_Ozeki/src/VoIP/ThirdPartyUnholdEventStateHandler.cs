/*
 * Handles leaving third-party hold on top of the PBX re-INVITE handler. Before the base Start
 * runs, it marks a leg ready when that leg is RemoteHeld while the other is InactiveHeld. It calls
 * OnFinished when both flags are set.
 */
namespace Ozeki.VoIP
{
    internal class ThirdPartyUnholdEventStateHandler : PBXReInviteEventStateHandler
    {
        public ThirdPartyUnholdEventStateHandler(IUpperSession session, ISessionCall caller, ISessionCall callee, bool sendErrorResponse, object sync, P2PEventStates state, CallParty startWith) : base(session, caller, callee, sendErrorResponse, sync, state, startWith)
        {

        }

        internal override void Start()
        {
            if (Caller.CallState == CallState.RemoteHeld && Callee.CallState == CallState.InactiveHeld)
            {
                CallerReady = true;
            }

            if (Callee.CallState == CallState.RemoteHeld && Caller.CallState == CallState.InactiveHeld)
            {
                CalleeReady = true;
            }

            // Both flags are read after these updates. The base Start runs whether or not
            // OnFinished was called.
            if (CallerReady && CalleeReady)
            {
                OnFinished();
            }
            base.Start();
        }
    }
}
