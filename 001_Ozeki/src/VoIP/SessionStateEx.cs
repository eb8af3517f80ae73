namespace Ozeki.VoIP
{
    public static class SessionStateEx
    {
        // return true when session ended or call not found or user not available
        public static bool IsSessionEnded(this SessionState sessionState)
        {
            switch (sessionState)
            {
                case SessionState.TransferCompleted:
                case SessionState.Busy:
                case SessionState.NotFound:
                case SessionState.NotAnswered:
                case SessionState.Cancelled:
                case SessionState.Redirected:
                case SessionState.Error:
                case SessionState.Aborted:
                case SessionState.CallerHungUp:
                case SessionState.CalleeHungUp:
                    return true;
                default:
                    return false;
            }
        }

        // return true when there is an error 
        public static bool IsSessionEndedWithError(this SessionState sessionState)
        {
            // A subset of ended states; Cancelled, Redirected and hang-ups do not count as errors.
            return sessionState == SessionState.Busy ||
                sessionState == SessionState.NotFound ||
                sessionState == SessionState.NotAnswered ||
                sessionState == SessionState.Error ||
                sessionState == SessionState.Aborted;
        }

        // return true when session is setup state
        public static bool IsSetup(this SessionState sessionState)
        {
            // None counts as setup, so a fresh session reports setup before any state change.
            return sessionState == SessionState.None ||
                sessionState == SessionState.Setup ||
                sessionState == SessionState.TransferSetup;
        }

        // return true when call is in ringing state
        public static bool IsRinging(this SessionState sessionState)
        {
            return sessionState == SessionState.Ringing;
        }

        // return true when call is in a phone call i.e connected state
        public static bool IsInCall(this SessionState sessionState)
        {
            // Depends on the enum order: every value from Connected up to Transferring counts as
            // in call.
            return (sessionState >= SessionState.Connected &&
                sessionState <= SessionState.Transferring);
        }

        // return true when call is held by caller, callee or both 
        public static bool IsHeld(this SessionState sessionState)
        {
            return sessionState == SessionState.OnHold ||
                   sessionState == SessionState.OnHoldInactive ||
                   sessionState == SessionState.CalleeOnHold ||
                   sessionState == SessionState.CallerOnHold;
        }

        public static bool IsTransferEnded(this SessionState sessionState)
        {
            return sessionState == SessionState.TransferCompleted ||
                    sessionState == SessionState.TransferFailed;
        }
        // return true when session closed by CallerHungUp/CalleeHungUp
        public static bool IsCompleted(this SessionState sessionState)
        {
            // Only hang-ups count here; this is what ActiveSessions uses to prune.
            return sessionState == SessionState.CallerHungUp ||
                   sessionState == SessionState.CalleeHungUp;
        }
    }
}
