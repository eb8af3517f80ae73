/*
 * Outcome of an HTTP send: success, still pending, or a failure kind.
 */
namespace Ozeki.Network
{
    public enum HttpSendStatus
    {
        OK,
        Pending,
        ConnectionFailure,
        InvalidURI,
        ProtocolError,
        Error,
        Timeout
    }
}
