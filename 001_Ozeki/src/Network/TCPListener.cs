/*
 * Accepts TCP connections on one port and keeps one client per remote endpoint. Listen registers
 * Callback with a TCP transport factory. Each accepted transport is wrapped by TCPClientFactory,
 * stored under its remote IPEndPoint, and removed again when the client disconnects. Protocols
 * added through AddProtocol go into a container shared with every client, including clients that
 * already exist.
 */
using System.Collections.Concurrent;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Listening service for TCP connections.
    /// </summary>
    public class TCPListener
    {
        private ITransportFactory _transportFactory;
        private ConcurrentDictionary<IPEndPoint, ITCPClient> _clients;
        private TCPClientFactory _clientFactory;
        private ProtocolHandlerContainer _protocols;
        private object _sync;
        private int _listenedPort;
        private bool _listening;

        /// <summary>
        /// Initializes a new instance of the <see cref="TCPListener"/> class.
        /// </summary>
        public TCPListener(string localAddress)
        {
            // The factory is created with the local address and a local port range of 20000–48000.
            _transportFactory = new TCPTransportFactory(localAddress, 20000, 48000);
            _clients = new ConcurrentDictionary<IPEndPoint, ITCPClient>();
            _protocols = new ProtocolHandlerContainer();
            _clientFactory = new TCPClientFactory(_protocols, _transportFactory);
            _sync = new object();
        }

        /// <summary>
        /// Binds the <see cref="TCPListener"/> to the specified port and starts listening.
        /// </summary>
        public bool Listen(int port)
        {
            lock (_sync)
            {
                // Only one port can be listened on at a time; a second Listen call returns false
                // until StopListen succeeds.
                if (_listening)
                    return false;

                bool result = _transportFactory.ListenPort(port, Callback);
                if (result)
                {
                    _listenedPort = port;
                    // Each successful Listen starts with an empty client table, so clients from an
                    // earlier session are no longer tracked.
                    _clients = new ConcurrentDictionary<IPEndPoint, ITCPClient>();
                }

                _listening = result;
                return result;
            }
        }

        /// <summary>
        /// Closes the listener.
        /// </summary>
        public bool StopListen()
        {
            lock (_sync)
            {
                if (!_listening)
                    return false;

                // A delegate built from the same method on the same instance compares equal, so
                // passing Callback again matches the registration made in Listen.
                var result = _transportFactory.UnsubscribeListenPort(_listenedPort, Callback);
                // When unsubscribing fails, the listener stays in the listening state, so
                // StopListen can be called again.
                if (result == UnsubscribePortResult.Success)
                    _listening = false;
                return result == UnsubscribePortResult.Success;
            }
        }

        /// <summary>
        /// Registers a new protocol for using it later.
        /// </summary>
        /// <param name="protocolHandler">the instance with you we can handle the arrived data</param>
        public void AddProtocol(IProtocolHandler protocolHandler)
        {
            _protocols.Add(protocolHandler);
        }

        private void Callback(object sender, GenericEventArgs<ITransport> e)
        {
            // Callback takes the same lock as Listen and StopListen, so accepting a client cannot
            // interleave with starting or stopping.
            lock (_sync)
            {
                var client = _clientFactory.CreateServerSideClient(e.Item);
                client.Disconnected += client_Disconnected;
                // IPEndPoint compares by address and port, so a freshly built endpoint finds the
                // same dictionary entry.
                var ep = IPEndPointResolver.CreateIPEndPoint(e.Item.RemoteAddress, e.Item.RemotePort);
                // If an entry for this endpoint already exists, TryAdd keeps the old client and
                // does not store the new one.
                _clients.TryAdd(ep, client);
            }
        }

        private void client_Disconnected(object sender, System.EventArgs e)
        {
            var client = sender as ITCPClient;
            if (client == null)
                return;
            // The handler is detached first so it runs at most once per client.
            client.Disconnected -= client_Disconnected;
            var ep = IPEndPointResolver.CreateIPEndPoint(client.RemoteAddress, client.RemotePort);
            // The out argument reuses the local variable; only removing the entry matters here.
            _clients.TryRemove(ep, out client);
        }
    }
}
