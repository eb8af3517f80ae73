/*
 * Turns network address change notifications into lists of added and removed local addresses. It
 * compares the current up, non-loopback IPv4 addresses with the addresses the transport factory
 * container reports, and raises NetworkAddressChanged only when the two differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Monitors network changes.
    /// </summary>
    public class NetworkChangeHandler
    {
        /// <summary>
        /// Gets the transport factory container.
        /// </summary>
        protected ITransportFactoryContainer TransportFactoryContainer { get; private set; }

        /// <summary>
        /// Occurs when the network address is changed.
        /// </summary>
        public event EventHandler<NetworkAddressChangedEventArgs> NetworkAddressChanged;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkChangeHandler"/> class.
        /// </summary>
        public NetworkChangeHandler(DependencyContainer container)
        {
            // The container must be able to resolve ITransportFactoryContainer, otherwise the
            // constructor fails before any subscription is made.
            TransportFactoryContainer = container.Resolve<ITransportFactoryContainer>();
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            // Subscribing to the static NetworkChange class runs its static constructor, which
            // creates the platform-specific event source.
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        }

        private void NetworkChange_NetworkAddressChanged(object sender, System.EventArgs e)
        {
            var localAddresses = NetworkAddressHelper.GetLocalAddresses();
            var localAddressesAsString = TransportFactoryContainer.GetLocalAddresses();

            List<string> newAddresses = new List<string>();
            foreach (var localAddress in localAddresses)
            {
                var localAddressAsString = localAddress.ToString();
                if (!localAddressesAsString.Contains(localAddressAsString))
                    newAddresses.Add(localAddressAsString);
            }

            List<string> removedAddresses = new List<string>();
            foreach (var localAddressAsString in localAddressesAsString)
            {
                if (!localAddresses.Any(ipAddress => ipAddress.ToString() == localAddressAsString))
                    removedAddresses.Add(localAddressAsString);
            }

            // No event is raised when both sets match, even though the platform reported a change.
            if (newAddresses.Count == 0 && removedAddresses.Count == 0)
                return;

            OnNetworkAddressChanged(newAddresses, removedAddresses);
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, System.EventArgs eventArgs)
        {
            
        }

        private void OnNetworkAddressChanged(IEnumerable<string> newAddresses, IEnumerable<string> removedAddresses)
        {
            var networkAddressChanged = NetworkAddressChanged;
            if (networkAddressChanged != null)
                networkAddressChanged(this, new NetworkAddressChangedEventArgs(newAddresses, removedAddresses));
        }
    }
}
