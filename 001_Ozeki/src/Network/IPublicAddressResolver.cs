using System.Collections.Generic;

namespace Ozeki.Network
{
    /// <summary>
    /// QueryPublicAddresses only schedules the work. Until the results arrive, GetPublicIP falls
    /// back to the local address, so callers may first see a private address.
    /// </summary>
    public interface IPublicAddressResolver
    {
        /// <summary>
        /// Schedules a public IP query for a collection of local IP addresses
        /// </summary>
        /// <param name="localAddresses"></param>
        /// <param name="natConfig"></param>
        void QueryPublicAddresses(IEnumerable<string> localAddresses, INatConfiguration natConfig);

        /// <summary>
        /// Gets public IP address for a given local address matching the NAT config
        /// When the public address is not gathered yet it returns the local address
        /// Returns remoteAddress when no NAT Config is set for the local address
        /// </summary>
        /// <param name="localAddress"></param>
        /// <param name="remoteAddress">Remote IP to connect to</param>
        /// <param name="natConfig"> </param>
        /// <returns>Public IP or given IP address when no public IP is found for the local address</returns>
        string GetPublicIP(string localAddress, string remoteAddress, INatConfiguration natConfig);
    }
}
