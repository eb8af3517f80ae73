/*
 * Stores plain transports by local endpoint and wraps a stored transport for talking to a NAT
 * server. AddTransport and RemoveTransport both build the key by parsing the transport's
 * LocalAddress, so it must be an IP literal, and GetTransport needs an endpoint equal to that key.
 * CreateNatTransport builds a proxy over a second shared socket for shared UDP transports and a
 * direct NatTransport for every other transport.
 */
using System.Collections.Concurrent;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Contains the not shared transports.
    /// </summary>
    public class NatTransportContainer : INatTransportFactory, IContainerChecker
    {
        private readonly ConcurrentDictionary<IPEndPoint, ITransport> _transports;
        private ITransportFactoryContainer _tfContainer;

        /// <summary>
        /// Constructs a new instance of <see cref="NatTransportContainer"/>.
        /// </summary>
        /// <param name="container">Contains all subsystem instances.</param>
        public NatTransportContainer(DependencyContainer container)
        {
            _tfContainer = container.Resolve<ITransportFactoryContainer>();
            _transports = new ConcurrentDictionary<IPEndPoint, ITransport>();
        }
        public void AddTransport(ITransport item)
        {
            IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(item.LocalAddress), item.LocalPort);
            // TryAdd keeps the first transport stored for an endpoint; another one with the same
            // local address and port is not stored.
            _transports.TryAdd(ipep, item);
        }

        public void RemoveTransport(ITransport item)
        {
            ITransport removedTransport;
            IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(item.LocalAddress), item.LocalPort);
            _transports.TryRemove(ipep, out removedTransport);
        }

        public ITransport GetTransport(IPEndPoint localEndPoint)
        {
            ITransport transport;
            // Returns null when nothing is stored under the endpoint.
            _transports.TryGetValue(localEndPoint, out transport);
            return transport;
        }

        /// <summary>
        /// Create a NAT transport.
        /// </summary>
        /// <param name="localEndPoint">Local end point of a stored transport.</param>
        /// <param name="remoteEndPoint">Address of the NAT server.</param>
        /// <returns>Transport layer the sets the NAT packet wrap/unwrap functions.</returns>
        public INatTransport CreateNatTransport(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
        {
            ITransport transport = GetTransport(localEndPoint);
            if (transport == null)
                return null;

            // For a shared UDP transport, a second shared transport is opened on the same local
            // address and port and connected to the server; the proxy receives both, with null as
            // the server side if creation failed.
            if (transport.Protocol == TransportType.Udp && transport.ShareMode == TransportShareMode.Shared)
            {
                ITransport serverTransport = _tfContainer.CreateTransport(transport.LocalAddress, transport.LocalPort,
                    transport.Protocol, TransportShareMode.Shared);
                if (serverTransport != null) serverTransport.Connect(remoteEndPoint.Address.ToString(), remoteEndPoint.Port);
                return new NatProxyTransport(transport, serverTransport);
            }

            NatTransport natTransport = new NatTransport(transport);
            natTransport.SetStunServerAddress(remoteEndPoint);
            return natTransport;
        }

        public bool IsCleared()
        {
            // True once every added transport has been removed again.
            return _transports.Count == 0;
        }
    }
}
