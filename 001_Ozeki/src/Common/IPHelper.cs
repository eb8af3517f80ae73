using System.Net;
using System.Net.Sockets;

namespace Ozeki.Common
{
    /// <summary>
    /// Helper functions for IP addresses.
    /// </summary>
    public static class IPHelper
    {
        /// <summary>
        /// Splits an address to a tuple containing host and port.
        /// </summary>
        /// <param name="address">Host and port.</param>
        /// <param name="defaultPort">Default port if none specified.</param>
        /// <returns>Tuple of host and port.</returns>
        public static OzTuple<string, int> SplitAddress(string address, int defaultPort = 0)
        {
            // Only the first two colon-separated parts are read, so "cam:554" gives ("cam", 554)
            // and anything after a second colon is dropped.
            string[] parts = address.Split(':');
            string host = parts[0];
            int port = defaultPort;
            if(parts.Length > 1)
            {
                // A missing or unparsable port falls back to defaultPort; "cam:abc" gives ("cam",
                // defaultPort).
                if(int.TryParse(parts[1], out port) == false)
                {
                    port = defaultPort;
                }
            }
            return new OzTuple<string, int>(host, port);
        }

        /// <summary>
        /// Returns the first address based on the given address family.
        /// </summary>
        /// <param name="addressFamily">The address family.</param>
        /// <returns>First address.</returns>
        public static IPAddress GetAddress(AddressFamily addressFamily)
        {
            IPAddress[] addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            IPAddress ipAddress = null;
            foreach (IPAddress ip in addressList)
            {
                // The first non-loopback match in DNS order wins; null is returned when the host
                // has no address of that family.
                if (ip.AddressFamily == addressFamily && !IPAddress.IsLoopback(ip))
                {
                    ipAddress = ip;
                    break;
                }
            }
            return ipAddress;
        }
    }
}
