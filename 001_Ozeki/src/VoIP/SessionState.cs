namespace Ozeki.VoIP
{
    /// <summary>
    /// State of a PBX session. The order matters: every state from Connected to Transferring counts as in call (SessionStateEx.IsInCall).
    /// </summary>
    public enum SessionState
    {
        None,
        Created,
        Setup,
        Ringing,
        TransferSetup,
        Connected,
        InCall,
        OnHold,
        OnHoldInactive,
        CallerOnHold,
        CalleeOnHold,
        TransferRequested,
        TransferFailed,
        Transferring,
        TransferCompleted,
        Busy,
        NotFound,
        NotAnswered,
        Cancelled,
        Redirected,
        Error,
        Aborted,
        CallerHungUp,
        CalleeHungUp
    }
}
