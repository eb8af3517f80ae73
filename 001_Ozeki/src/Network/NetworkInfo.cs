using System.Net;

namespace Ozeki.Network
{
    /// <summary>
    /// Contains local network information
    /// </summary>
    public class NetworkInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkInfo"/> class.
        /// </summary>
        /// <param name="isLocalAddress">If the local address is a private address.</param>
        /// <param name="localAddress">The local IP address.</param>
        /// <param name="netMask">The netmask.</param>
        public NetworkInfo(bool isLocalAddress, IPAddress localAddress, IPAddress netMask)
        {
            // The values are stored as given; the IP and mask are not checked against each other.
            IsLocalNetworkAddress = isLocalAddress;
            LocalAddress = localAddress;
            NetMask = netMask;
        }

        /// <summary>
        /// Determines whether this IP address is a private address.
        /// </summary>
        /// <example>
        /// returns true if the IP belongs to: 10.0.0.0/8, 172.16.0.0/12, 192.168.0.0/16
        /// </example>
        public bool IsLocalNetworkAddress { get; private set; }

        /// <summary>
        /// Gets the local address.
        /// </summary>
        public IPAddress LocalAddress { get; private set; }

        /// <summary>
        /// Gets the netmask.
        /// </summary>
        public IPAddress NetMask { get; private set; }
    }
}
