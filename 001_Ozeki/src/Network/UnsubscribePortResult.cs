/*
 * Result of unsubscribing a port listener: success, not subscribed, failure, or error.
 */
namespace Ozeki.Network
{
    public enum UnsubscribePortResult
    {
        Success,
        NotContains,
        NotSuccess,
        Error
    }
}
