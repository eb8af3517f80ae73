using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Ozeki;

namespace Ozeki.Network
{
    /// <summary>
    /// Provides method to query network address properties.
    /// </summary>
    public static class NetworkAddressHelper
    {
        /// <summary>
        /// Gets the first local IP address.
        /// </summary>
        /// <returns></returns>
        public static IPAddress GetLocalIP()
        {
            // The UDP connect sends no packet; it only makes the OS pick the outgoing interface
            // for this route, whose address is then read back.
            var remote = "8.8.8.8";
            var remotePort = 80;
            var localIP = GetLocalAddressUsingUdpClient(remote, remotePort);
            // When the network is unavailable the helper returns IPAddress.None, not null, so this
            // loopback fallback covers both the null and the IPAddress.None case.
            if (localIP == null || IPAddress.None.Equals(localIP))
                return IPAddress.Parse("127.0.0.1");
            return localIP;
        }

        /// <summary>
        /// Returns the corresponding IP prefix.
        /// </summary>
        /// <param name="subnetMask"></param>
        /// <example>255.255.255.128 -> 25</example>
        /// <example>255.255.128.0 -> 17</example>
        /// <returns></returns>
        public static int ConvertSubnetToPrefix(string subnetMask)
        {
            int prefix = 0;
            foreach (string octet in subnetMask.Split('.'))
            {
                // byte.Parse throws on an octet outside 0..255 or on non-numeric text; nothing
                // here catches it.
                for (byte b = byte.Parse(octet); b != 0; b >>= 1)
                    prefix += b & 1;
            }
            return prefix;
        }

        /// <summary>
        /// Converts a prefix into its corresponding subnet mask.
        /// </summary>
        /// <param name="prefix"></param>
        /// <example>25 -> 255.255.255.128</example>
        /// <example>17 -> 255.255.128.0</example>
        /// <returns></returns>
        public static string ConvertPrefixToSubnet(int prefix)
        {
            // A negative prefix maps to the all-zero mask.
            if (prefix < 0) return "0.0.0.0";
            string subnet = "";
            int octetCount = prefix / 8;

            // Prefixes of 32 or more clamp to the full mask; this also keeps the partial-octet
            // step below from adding a fifth octet.
            if (octetCount == 4 || octetCount > 4)
            {
                return "255.255.255.255";
            }

            for (int i = 1; i <= octetCount; i++)
            {
                subnet += "255.";
            }

            int remainder = prefix % 8;
            string binary = new string('1', remainder);
            string postfix = new string('0', 8 - remainder);
            int value = Convert.ToInt32(binary + postfix, 2);
            subnet += value.ToString();

            // One octet has just been written, so this counts the trailing zero octets; prefix 25
            // leaves 0 of them, prefix 8 leaves 2.
            int missingOctets = 4 - (octetCount + 1);
            if (missingOctets == 0)
                return subnet;

            for (int i = 1; i <= missingOctets; i++)
            {
                subnet += ".0";
            }

            return subnet;
        }

        /// <summary>
        /// Gets the available IPv4 network interfaces of this device.
        /// </summary>
        public static List<IPAddress> GetAddressList()
        {
            // A null platform info yields an empty list rather than null.
            var networkInfo = OzNetworkInfoFactory.CreateNetworkInfo();
            if (networkInfo == null)
                return new List<IPAddress>();
            return networkInfo.GetIPAddresses();
        }
        
        /// <summary>
        /// Returns all available IPv4 network network interfaces.
        /// </summary>
        /// <returns></returns>
        public static List<IPAddress> GetLocalAddresses()
        {
            var addressList = new List<IPAddress>();
            var interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (var netInterface in interfaces)
            {
                // Only interfaces that are up and are not loopback count, and only their IPv4
                // unicast addresses are kept.
                if(netInterface.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
                    continue;
                if(netInterface.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    continue;
                var properties = netInterface.GetIPProperties();
                var unicastAddresses = properties.UnicastAddresses;
                foreach (var unicast in unicastAddresses)
                {
                    if(unicast.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        continue;
                    addressList.Add(unicast.Address);
                }
            }
            return addressList;
        }

        /// <summary>
        /// Returns the unicast addresses of the interfaces that are up and are not loopback,
        /// IPv4 ones when includeIPv4 and IPv6 ones when includeIPv6.
        /// </summary>
        public static List<IPAddress> GetLocalAddresses(bool includeIPv4, bool includeIPv6)
        {
            var addressList = new List<IPAddress>();
            foreach (var netInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (netInterface.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
                    continue;
                if (netInterface.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    continue;
                foreach (var unicast in netInterface.GetIPProperties().UnicastAddresses)
                {
                    var family = unicast.Address.AddressFamily;
                    if ((includeIPv4 && family == System.Net.Sockets.AddressFamily.InterNetwork)
                        || (includeIPv6 && family == System.Net.Sockets.AddressFamily.InterNetworkV6))
                        addressList.Add(unicast.Address);
                }
            }
            return addressList;
        }

        /// <summary>
        /// Attempts to determine the local address to which the interface connects. Returns null if a local address cannot be determined for any reason.
        /// </summary>
        /// <param name="remoteAddress">remote address</param>
        /// <param name="remotePort">remote port</param>
        /// <returns></returns>
        public static string GetLocalAddress(string remoteAddress, int remotePort)
        {
            try
            {
                var remote = IPEndPointResolver.CreateIPEndPoint(remoteAddress, remotePort);
                if (remote == null)
                    return null;

                // The address from network information is preferred; the UDP route probe runs only
                // when that has no local address.
                var netInfo = remote.Address.GetNetworkInformation();
                if (netInfo.LocalAddress != null)
                    return netInfo.LocalAddress.ToString();

                var localIP = GetLocalAddressUsingUdpClient(remoteAddress, remotePort);
                if (localIP == null)
                    return null;
                return localIP.ToString();
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into null, so callers must test for null
                // instead of catching.
                OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, ex.Message);
                return null;
            }
        }

        private static IPAddress GetLocalAddressUsingUdpClient(string remoteAddress, int remotePort)
        {
            // Without any available network this skips the probe and returns IPAddress.None.
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                var udpClient = new UdpClient();
                IPEndPoint localEP;
                try
                {
                    udpClient.Connect(remoteAddress, remotePort);
                    localEP = udpClient.Client.LocalEndPoint as IPEndPoint;
                }
                catch (SocketException)
                {
                    return null;
                }
                finally
                {
                    // The socket is closed right after its local endpoint is read, since it exists
                    // only for the route lookup.
                    udpClient.Close();
                }

                if (localEP == null)
                    return null;

                return localEP.Address;
            }

            return IPAddress.None;
        }
    }
}
