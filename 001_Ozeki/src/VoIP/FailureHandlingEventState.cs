/*
 * Shared base for event states that turn an INVITE failure response into a session Error carrying
 * its code and phrase.
 */
namespace Ozeki.VoIP;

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
