// Stand-in for the Android API: Android.Net.LinkProperties, from the machine's interface under the
// device's network.
using System.Collections.Generic;
using System.Linq;
using Java.Net;

namespace Android.Net
{
    public class LinkProperties : Java.Lang.Object
    {
        internal LinkProperties(Network network)
        {
            var nic = network.Interface;
            if (nic == null)
                return;

            var props = nic.GetIPProperties();
            InterfaceName = nic.Name;
            LinkAddresses = props.UnicastAddresses.Select(a => new LinkAddress(InetAddress.From(a.Address), a.PrefixLength)).ToList();
            // Only one default route per gateway; on Android the list also holds routes to the
            // link's own subnets.
            Routes = props.GatewayAddresses.Select(g => new RouteInfo(InetAddress.From(g.Address))).ToList();
            DnsServers = props.DnsAddresses.Select(InetAddress.From).ToList();
        }

        public string InterfaceName { get; }

        public IList<LinkAddress> LinkAddresses { get; } = new List<LinkAddress>();

        public IList<RouteInfo> Routes { get; } = new List<RouteInfo>();

        public IList<InetAddress> DnsServers { get; } = new List<InetAddress>();
    }
}
