// Stand-in for the Android API: Java.Net.InetAddress over System.Net.IPAddress.
using System.Net;
using System.Net.Sockets;

namespace Java.Net
{
    public class InetAddress : Java.Lang.Object
    {
        internal IPAddress Address { get; }

        internal InetAddress(IPAddress address)
        {
            Address = address;
        }

        internal static InetAddress From(IPAddress address)
        {
            return address.AddressFamily == AddressFamily.InterNetworkV6 ? new Inet6Address(address) : new Inet4Address(address);
        }

        /// <summary>
        /// IPv6 comes out compressed, such as ::1, where Java writes every group, such as
        /// 0:0:0:0:0:0:0:1.
        /// </summary>
        public string HostAddress => Address.ToString();

        public bool IsAnyLocalAddress => Address.Equals(IPAddress.Any) || Address.Equals(IPAddress.IPv6Any);

        public bool IsLinkLocalAddress
        {
            get
            {
                if (Address.AddressFamily == AddressFamily.InterNetworkV6)
                    return Address.IsIPv6LinkLocal;
                var b = Address.GetAddressBytes();
                return b[0] == 169 && b[1] == 254;
            }
        }

        public bool IsMulticastAddress
        {
            get
            {
                if (Address.AddressFamily == AddressFamily.InterNetworkV6)
                    return Address.IsIPv6Multicast;
                return (Address.GetAddressBytes()[0] & 0xF0) == 224;
            }
        }

        public bool IsLoopbackAddress => IPAddress.IsLoopback(Address);
    }
}
