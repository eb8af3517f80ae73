/*
 * Read-only NAT settings: traversal method, STUN server and its address, auto-detection, a static
 * public address, and whether NAT is used at all.
 */
namespace Ozeki.Network
{
    public interface INatConfiguration
    {
        NatTraversalMethod TraversalMethodType { get; }
        NatRemoteServer StunServer { get; }
        bool AutoDetect { get; }
        string StaticPublicAddress { get; }
        bool UseNat { get; }
        string StunServerAddress { get; }
    }
}
