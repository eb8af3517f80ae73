/*
 * Lists the outcomes a call's routing can end in: connecting, redirecting, rejecting, or a named
 * failure.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// Outcome of routing a call.
    /// </summary>
    public enum RoutingResultStatus
    {
        Connect,
        Redirection,
        Reject,
        DialEmpty,
        DialplanAbort,
        DialplanDestinationError,
        ExtensionNotFound,
        ExtensionNotAvailable,
        LoopDetected,
        MaxDepthReached,
        Error
    }
}
