/*
 * Keeps SIP listening in step with the host's addresses. When the set of network addresses
 * changes, it listens on new addresses and unsubscribes removed ones for each configured port,
 * removes transport factories for removed addresses, then rewrites the configured
 * listened-endpoint list from the port container. Ports bound to any address follow every change,
 * while ports bound to a fixed address react only when that exact address is added or removed.
 */
namespace Ozeki.VoIP
{
    using System.Collections.Generic;

    public class PBXNetworkChangeHandler
    {
        private Ozeki.Network.NetworkChangeHandler _networkChangeHandler;
        private Ozeki.Network.ListenPortContainer _listenPortContainer;
        private ListenPortConfigContainer _listenPortConfigContainer;
        private ISIPTransportLayer _sipTransportLayer;
        private TransportFactoryManager _transportFactoryManager;
        private Ozeki.Network.ITransportFactoryContainer _transportFactoryContainer;
        private IConfigurator _config;

        /// <summary>
        /// All collaborators come from the container, and the event subscription is made here, so
        /// address changes are handled from construction onward.
        /// </summary>
        public PBXNetworkChangeHandler(Ozeki.Common.DependencyContainer container)
        {
            _networkChangeHandler = container.Resolve<Ozeki.Network.NetworkChangeHandler>();
            _listenPortContainer = container.Resolve<Ozeki.Network.ListenPortContainer>();
            _listenPortConfigContainer = container.Resolve<ListenPortConfigContainer>();
            _sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            _transportFactoryManager = container.Resolve<TransportFactoryManager>();
            _transportFactoryContainer = container.Resolve<Ozeki.Network.ITransportFactoryContainer>();
            _config = container.Resolve<IConfigurator>();

            _networkChangeHandler.NetworkAddressChanged += NetworkChangeHandler_NetworkAddressChanged;
        }

        private void UpdateListenPortConfig()
        {
            // The direct cast throws InvalidCastException if the resolved IConfigurator is a
            // different implementation.
            Configurator config = (Configurator)_config;
            var listenedEndpoints = new List<Ozeki.Network.Endpoint>();
            // Flattens address/transport keys together with their port lists: for example, a UDP
            // key on one address with ports 5060 and 5061 gives two endpoints.
            foreach (var local in _listenPortContainer.Collection)
            {
                var transport = local.Key.TransportType;
                var address = local.Key.LocalAddress;
                foreach (var port in local.Value)
                {
                    listenedEndpoints.Add(new Ozeki.Network.Endpoint(address, transport, port));
                }
            }
            // The whole list is replaced rather than merged with the previous one.
            config.ListenedEndpoints = listenedEndpoints;
        }

        private void NetworkChangeHandler_NetworkAddressChanged(object sender, Ozeki.Network.NetworkAddressChangedEventArgs e)
        {
            var newAddresses = e.NewAddresses;
            foreach (var ndata in _listenPortConfigContainer.AnyAddressPorts)
            {
                int port = ndata.Item1;
                Ozeki.Network.TransportType transport = ndata.Item2;
                // Every new address gets this port, so an any-address port with two new addresses
                // produces two AddTransportFactory and ListenPort calls.
                foreach (string address in newAddresses)
                {
                    _transportFactoryManager.AddTransportFactory(address, transport);
                    _sipTransportLayer.ListenPort(address, port, transport);
                }
                var removedAddresses = e.RemovedAddresses;
                foreach (string address in removedAddresses)
                {
                    _sipTransportLayer.UnsubscribeListenPort(address, port, transport);
                }
            }
            foreach (var endpoint in _listenPortConfigContainer.FixedAddressPorts)
            {
                int port = endpoint.Port;
                Ozeki.Network.TransportType transport = endpoint.Transport;
                foreach (string address in newAddresses)
                {
                    // This is plain string equality, so the new address must be written exactly as
                    // in the fixed configuration to match.
                    if (address == endpoint.Address)
                    {
                        _transportFactoryManager.AddTransportFactory(address, transport);
                        _sipTransportLayer.ListenPort(address, port, transport);
                    }
                }
                var removedAddresses = e.RemovedAddresses;
                foreach (string address in removedAddresses)
                {
                    if (address == endpoint.Address)
                    {
                        _sipTransportLayer.UnsubscribeListenPort(address, port, transport);
                    }
                }
            }

            // UDP, TCP and TLS factories are removed for every removed address, even if no
            // configured port used that transport on it.
            var removedAddresses1 = e.RemovedAddresses;
            foreach (string address in removedAddresses1)
            {
                _transportFactoryContainer.TryRemoveFactory(address, Ozeki.Network.TransportType.Udp);
                _transportFactoryContainer.TryRemoveFactory(address, Ozeki.Network.TransportType.Tcp);
                _transportFactoryContainer.TryRemoveFactory(address, Ozeki.Network.TransportType.Tls);
            }

            // Runs after all listen and unsubscribe calls for this change have been made.
            UpdateListenPortConfig();
        }
    }
}
