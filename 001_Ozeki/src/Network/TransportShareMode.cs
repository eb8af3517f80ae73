/*
 * Whether a transport serves a single owner or is shared.
 */
namespace Ozeki.Network
{
    public enum TransportShareMode
    {
        Exclusive,
        Shared
    }
}
