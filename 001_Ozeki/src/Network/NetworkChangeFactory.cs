/*
 * Chooses a platform-specific source of network change events. On Linux the returned object
 * declares both events but no code in it ever raises them. Elsewhere it subscribes to the
 * framework's static NetworkChange events and re-raises them with itself as sender.
 */
using System;

using Ozeki.Common;

namespace Ozeki.Network
{
    internal static class NetworkChangeFactory
    {
        public static INetworkChange Create()
        {
            // The OS is checked each time Create is called.
            if (OSHelper.IsLinux)
                return new NetworkChangeLinux();
            return new NetworkChangeWindows();
        }
    }

    internal class NetworkChangeLinux : INetworkChange
    {
        public event EventHandler NetworkAvailabilityChanged;
        public event EventHandler NetworkAddressChanged;

        public NetworkChangeLinux()
        {
        }
    }

    internal class NetworkChangeWindows : INetworkChange
    {
        public event EventHandler NetworkAvailabilityChanged;
        public event EventHandler NetworkAddressChanged;

        public NetworkChangeWindows()
        {
            // These static subscriptions are never removed, so the framework's static events keep
            // this instance reachable for the process lifetime.
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        }

        private void NetworkChange_NetworkAddressChanged(object sender, System.EventArgs e)
        {
            var handler = NetworkAddressChanged;
            if (handler != null)
                handler(this, e);
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, System.EventArgs e)
        {
            var handler = NetworkAvailabilityChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
