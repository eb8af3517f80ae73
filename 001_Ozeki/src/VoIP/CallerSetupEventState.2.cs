/*
 * Drives the caller leg during setup: Start hands both legs to SessionStarter, and the caller's
 * ACK and CANCEL are passed to the other party.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// Derives directly from the initial state, so failure responses are not reported as Error
    /// here.
    /// </summary>
    internal class CallerSetupEventState : InitialCallEventState
    {
        public override CallEventStates Type
        {
            get { return CallEventStates.Setup; }
        }

        public CallerSetupEventState(CallEventStateArgs args) : base(args)
        {
        }

        internal override void Start()
        {
            SessionStarter.Start(Call, OtherParty);
        }

        internal override void OnACKReceived(AckArgs e)
        {
            OtherParty.Invite.SendACK(e);
        }

        internal override void OnCancelReceived(CancelRequestArgs e)
        {
            OtherParty.Cancel.SendCancel(e);
            // A forwarded CANCEL ends the session as Cancelled.
            OnChangeSessionState(SessionState.Cancelled);
        }

        /// <summary>
        /// This empty override stops the base from reporting CallState.Error during caller setup.
        /// </summary>
        internal override void CallStateChanged(CallStateChangedArgs callState)
        {
        }

    }
}
