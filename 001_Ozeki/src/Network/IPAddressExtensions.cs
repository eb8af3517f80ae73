using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace Ozeki.Network
{
    /// <summary>
    /// Subnet questions about an address, answered from the addresses and masks of this machine's
    /// network interfaces that are up.
    /// </summary>
    public static class IPAddressExtensions
    {
        /// <summary>
        /// The local address and mask whose subnet holds address. When no interface's subnet holds
        /// it, the result has IsLocalNetworkAddress false and null address and mask.
        /// </summary>
        public static NetworkInfo GetNetworkInformation(this IPAddress address)
        {
            foreach (var local in GetLocalUnicastAddresses())
            {
                if (IsInSubnet(local.Address, address, local.IPv4Mask))
                    return new NetworkInfo(true, local.Address, local.IPv4Mask);
            }
            return new NetworkInfo(false, null, null);
        }

        /// <summary>
        /// True if both addresses lie in one subnet. Without a mask, the mask of the local
        /// interface that holds either address is used; if neither is local, the answer is false.
        /// </summary>
        public static bool IsInSameSubnet(this IPAddress address, IPAddress otherAddress, IPAddress subnetMask = null)
        {
            if (address == null || otherAddress == null)
                return false;
            if (subnetMask != null)
                return IsInSubnet(address, otherAddress, subnetMask);

            foreach (var local in GetLocalUnicastAddresses())
            {
                if (local.Address.Equals(address) || local.Address.Equals(otherAddress))
                    return IsInSubnet(address, otherAddress, local.IPv4Mask);
            }
            return false;
        }

        private static bool IsInSubnet(IPAddress a, IPAddress b, IPAddress mask)
        {
            if (a.AddressFamily != b.AddressFamily)
                return false;
            if (a.Equals(b))
                return true;
            if (mask == null)
                return false;
            var aBytes = a.GetAddressBytes();
            var bBytes = b.GetAddressBytes();
            var maskBytes = mask.GetAddressBytes();
            if (aBytes.Length != maskBytes.Length)
                return false;
            for (int i = 0; i < aBytes.Length; i++)
            {
                if ((aBytes[i] & maskBytes[i]) != (bBytes[i] & maskBytes[i]))
                    return false;
            }
            return true;
        }

        private static IEnumerable<UnicastIPAddressInformation> GetLocalUnicastAddresses()
        {
            var result = new List<UnicastIPAddressInformation>();
            try
            {
                foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (netInterface.OperationalStatus != OperationalStatus.Up)
                        continue;
                    result.AddRange(netInterface.GetIPProperties().UnicastAddresses);
                }
            }
            catch (NetworkInformationException)
            {
            }
            return result;
        }
    }
}
