using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Ozeki.Network
{
    /// <summary>
    /// Turns a host (an IP address or a name) and a port into an IPEndPoint.
    /// </summary>
    public static class IPEndPointResolver
    {
        /// <summary>
        /// A name is looked up through DNS; IPv4 addresses are taken first unless preferIPv6 is
        /// set, then the other family. Returns null if the host is empty, invalid or cannot be
        /// resolved.
        /// </summary>
        public static IPEndPoint CreateIPEndPoint(string host, int port = 0, bool preferIPv6 = false)
        {
            if (string.IsNullOrEmpty(host))
                return null;

            IPAddress address;
            if (IPAddress.TryParse(host, out address))
                return new IPEndPoint(address, port);

            try
            {
                var addresses = Dns.GetHostAddresses(host);
                var preferred = preferIPv6 ? System.Net.Sockets.AddressFamily.InterNetworkV6 : System.Net.Sockets.AddressFamily.InterNetwork;
                address = addresses.FirstOrDefault(a => a.AddressFamily == preferred) ?? addresses.FirstOrDefault();
                return address == null ? null : new IPEndPoint(address, port);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The host without a port (port 0). With waitForResolving2sec a name lookup is given at
        /// most 2 seconds, and null is returned when it takes longer.
        /// </summary>
        public static IPEndPoint CreateIPEndPoint(string host, bool waitForResolving2sec)
        {
            if (!waitForResolving2sec)
                return CreateIPEndPoint(host);
            var lookup = System.Threading.Tasks.Task.Run(() => CreateIPEndPoint(host));
            return lookup.Wait(2000) ? lookup.Result : null;
        }
    }
}
