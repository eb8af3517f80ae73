/*
 * Builds the NAT traversal object for a local endpoint from the configured method type, creating a
 * transport to the configured server only for STUN and TURN. Any other type gets a NoNatMethod,
 * and DetectMethod lets callers skip traversal for peers on the local subnet.
 */
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Creates objects that implement NAT traversal methods.
    /// </summary>
    public class TraversalMethodFactory
    {
        private INatTransportFactory _transportFactory;

        public TraversalMethodFactory(DependencyContainer container)
        {
            _transportFactory = container.Resolve<INatTransportFactory>();
        }

        /// <summary>
        /// Creates a NAT traversal method according to the specified type.
        /// </summary>
        /// <param name="localEndPoint">NAT traversal method will act on this endpoint.</param>
        /// <param name="natConfig">Configuration that sets the method type.</param>
        /// <returns>A NAT traversal method.</returns>
        public ITraversalMethod Create(IPEndPoint localEndPoint, INatConfiguration natConfig)
        {
            INatTransport natTransport = null;
            // Returns null instead of a method when STUN or TURN is chosen but the server is
            // missing, its address does not resolve, or no transport can be created.
            if (natConfig.TraversalMethodType == NatTraversalMethod.STUN ||
                natConfig.TraversalMethodType == NatTraversalMethod.TURN)
            {
                if (natConfig.StunServer == null)
                    return null;
                IPEndPoint serverAddress = natConfig.StunServer.GetTransportAddress();
                if (serverAddress == null)
                    return null;
                natTransport = _transportFactory.CreateNatTransport(localEndPoint, serverAddress);
                if (natTransport == null)
                    return null;
            }
            // For every type other than STUN or TURN, natTransport stays null and is not needed.
            switch (natConfig.TraversalMethodType)
            {
                case NatTraversalMethod.STUN:
                    return new StunMethod(localEndPoint, natTransport);
                case NatTraversalMethod.TURN:
                    // TURN also keeps the server itself so its requests can carry that server's
                    // credentials.
                    return new TurnMethod(localEndPoint, natTransport) { Server = natConfig.StunServer };
                default:
                    return new NoNatMethod(localEndPoint);
            }
        }

        public NatTraversalMethod DetectMethod(IPAddress localAddress, IPAddress remoteAddress, INatConfiguration natConfig)
        {
            // Peers in the same subnet need no traversal, so None overrides the configured method.
            if (localAddress.IsInSameSubnet(remoteAddress, null))
                return NatTraversalMethod.None;
            return natConfig.TraversalMethodType;
        }
    }
}
