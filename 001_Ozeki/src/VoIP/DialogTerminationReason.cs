/*
 * Why a dialog ended: normally, by timeout, through a connection error, or unknown.
 */
namespace Ozeki.VoIP
{
    public enum DialogTerminationReason
    {
        Normal,
        Timeout,
        ConnectionError,
        UnknownError
    }
}
