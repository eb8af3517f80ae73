using System.Collections.Generic;
using System.Net;

namespace Ozeki.Network
{
    /// <summary>
    /// The kernel's OzNetworkInfo seen through the names the network code uses.
    /// </summary>
    public class OzNetworkInfoAdapter
    {
        private readonly OzNetworkInfo _info;

        public OzNetworkInfoAdapter(OzNetworkInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// The platform's IPv4 addresses, loopback left out.
        /// </summary>
        public List<IPAddress> GetIPAddresses()
        {
            return _info.PlatformSpecificAddressList();
        }

        public IPAddress GetDefaultIPAddress()
        {
            return _info.PlatformSpecificDefaultIP();
        }
    }
}
