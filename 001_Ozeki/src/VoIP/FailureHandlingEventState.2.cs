/*
 * Reports any INVITE failure response as a session Error, carrying the response's status code and
 * reason phrase.
 */
using Ozeki.Media;


namespace Ozeki.VoIP
{
    internal abstract class FailureHandlingEventState : InitialCallEventState
    {
        protected FailureHandlingEventState(CallEventStateArgs args) : base(args)
        {
        }

        internal override void OnFailureResponseReceived(InviteResponseArgs e)
        {
            OnChangeSessionState(SessionState.Error, e.StatusCode, e.ReasonPhrase);
        }
    }
}
