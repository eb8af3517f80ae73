/*
 * Contract for managing NAT bindings. It creates a public binding for a local endpoint, optionally
 * kept alive, and deletes it again. It can detect NAT settings between a local and a PBX address,
 * look up a public address, and start a discovery that reports through a callback.
 */
using System.Net;

namespace Ozeki.Network
{
    public interface INatManager
    {
        IPEndPoint CreateBinding(IPEndPoint localEndPoint, INatConfiguration natConfig, bool keepAlive);

        void DeleteBinding(IPEndPoint localEndPoint);

        INatConfiguration AutoDetectNatSettings(IPAddress localAddress, IPAddress pbxAddress, INatConfiguration natConfig);

        string GetPublicAddress(string localAddress, INatConfiguration natConfig);

        bool BeginDiscover(string localAddress, string stunServerAddress, NatDiscoveryCallback callback);
    }
}
