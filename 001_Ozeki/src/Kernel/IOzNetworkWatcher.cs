using System;

namespace Ozeki
{
    /// <summary>
    /// Reports changes of the device's network connection.
    /// </summary>
    public interface IOzNetworkWatcher
    {
        event EventHandler OnWiFiConnected;
        event EventHandler OnMobileConnected;
        event EventHandler OnEthernetConnected;
        event EventHandler OnDisconnected;
        event EventHandler OnNetworkAvailabilityChanged;
        event EventHandler OnNetworkAddressChanged;
    }
}
