/*
 * Handles the callee leg while a relayed call is being set up. Provisional and 200 OK responses
 * are forwarded to the other party, provisionals are reported as Ringing, and the transition to
 * in-call is reported. Failure responses are forwarded only when the constructor flag asks for it,
 * and are always reported as Error.
 */
namespace Ozeki.VoIP
{
    internal class CalleeSetupEventState : FailureHandlingEventState
    {
        /// <summary>
        /// When false, a failure response is still reported as Error but is not relayed to the
        /// other party.
        /// </summary>
        private bool _sendErrorResponse;

        public override CallEventStates Type
        {
            get { return CallEventStates.Setup; }
        }

        public CalleeSetupEventState(CallEventStateArgs args, bool sendError) : base(args)
        {
            _sendErrorResponse = sendError;
        }

        internal override void OnProvisonalResponseReceived(InviteResponseArgs e)
        {
            OtherParty.Invite.SendResponse(e);
            // The response's own status code and reason phrase go with the Ringing state.
            OnChangeSessionState(SessionState.Ringing, e.StatusCode, e.ReasonPhrase);
        }

        internal override void OnOKResponseReceived(InviteResponseArgs e)
        {
            OtherParty.Invite.SendResponse(e);
        }

        internal override void OnFailureResponseReceived(InviteResponseArgs e)
        {
            if (_sendErrorResponse)
                OtherParty.Invite.SendResponse(e);

            base.OnFailureResponseReceived(e);
        }

        internal override void CallStateChanged(CallStateChangedArgs e)
        {
            if (e.State == CallState.InCall)
                OnChangeSessionState(SessionState.InCall);

            // The base call still reports a CallState.Error as a session Error.
            base.CallStateChanged(e);
        }
    }
}
