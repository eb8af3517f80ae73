/*
 * Wraps an accepted transport in a TCPClient that starts out connected and shares the listener's
 * protocol container, so every client parses with the same handlers.
 */
namespace Ozeki.Network
{
    internal class TCPClientFactory
    {
        private ProtocolHandlerContainer _protocols;
        private ITransportFactory _transportFactory;

        public TCPClientFactory(ProtocolHandlerContainer protocols, ITransportFactory transportFactory)
        {
            _protocols = protocols;
            _transportFactory = transportFactory;
        }

        public ITCPClient CreateServerSideClient(ITransport transport)
        {
            var client = new TCPClient(transport, true, _protocols);
            // When the client disconnects, its transport is handed back to the factory's Remove.
            client.Disconnected += (sender, e) => { _transportFactory.Remove(transport); };
            return client;
        }
    }
}
