/*
 * Re-INVITE handler for taking a third-party hold off both parties. It treats a party as already
 * done when that party's call is RemoteHeld while the other's is InactiveHeld.
 */
namespace Ozeki.VoIP
{
    class ThirdPartyUnholdEventStateHandler : PBXReInviteEventStateHandler
    {
        public ThirdPartyUnholdEventStateHandler(IUpperSession session, ISessionCall caller, ISessionCall callee, bool sendErrorResponse, object sync, P2PEventStates state, CallParty startWith)
            : base(session, caller, callee, sendErrorResponse, sync, state, startWith)
        {
        }

        /// <summary>
        /// These checks alone mark at most one side, since each needs the two calls in opposite
        /// states; a marked side then counts as finished without its INVITE completing. base.Start
        /// runs in every case.
        /// </summary>
        internal override void Start()
        {
            if (Caller.CallState == CallState.RemoteHeld && Callee.CallState == CallState.InactiveHeld)
                CallerReady = true;

            if (Callee.CallState == CallState.RemoteHeld && Caller.CallState == CallState.InactiveHeld)
                CalleeReady = true;

            if (CallerReady && CalleeReady)
                OnFinished();

            base.Start();
        }
    }
}
