using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Ozeki
{
    /// <summary>
    /// The machine's IP addresses. A platform installs its own implementation with SetInstance;
    /// the default one reads the interfaces that .NET sees.
    /// </summary>
    public class OzNetworkInfo
    {
        public static OzNetworkInfo Instance { get; private set; } = new OzNetworkInfo();

        /// <summary>
        /// The watcher that reports the platform's network changes, once one is subscribed.
        /// </summary>
        public IOzNetworkWatcher NetworkWatcher { get; private set; }

        protected static void SetInstance(OzNetworkInfo instance)
        {
            Instance = instance;
        }

        public virtual IPAddress PlatformSpecificDefaultIP()
        {
            return PlatformSpecificAddressList().FirstOrDefault() ?? IPAddress.Loopback;
        }

        /// <summary>
        /// IPv4 addresses of the interfaces that are up, loopback left out.
        /// </summary>
        public virtual List<IPAddress> PlatformSpecificAddressList()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(ni => ni.GetIPProperties().UnicastAddresses)
                .Select(ua => ua.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
                .ToList();
        }

        public void subscribeToNetworkChangedOnAndroid(IOzNetworkWatcher watcher)
        {
            NetworkWatcher = watcher;
        }
    }
}
