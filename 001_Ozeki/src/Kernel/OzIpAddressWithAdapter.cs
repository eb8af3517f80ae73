using System.Collections.Generic;
using System.Net.Sockets;

namespace Ozeki
{
    /// <summary>
    /// An address of a network interface, with its mask, gateway and DNS servers.
    /// </summary>
    public class OzIpAddressWithAdapter
    {
        public OzManagedNetworkInterface Adapter { get; set; }
        public AddressFamily AddressFamily { get; set; }
        public string IPAddress { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public List<string> DNSAddresses { get; } = new List<string>();
    }
}
