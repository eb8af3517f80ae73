/*
 * Builds the process-wide softphone. It validates the port range and license, resolves and checks
 * the local address, builds a dependency container, and registers UDP, TCP and TLS transport
 * factories for one address or for every local address. The public overloads all funnel into one
 * private method. That method caches a single instance keyed only by the address string the caller
 * gave.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public static class SoftPhoneFactory
    {
        /// <summary>
        /// There is one shared instance. A call with a different address replaces this cache, and
        /// the replaced phone is no longer kept here.
        /// </summary>
        private static ISoftPhone _instance;
        private static string _ipAddress;

        public static ISoftPhone CreateSoftPhone(SoftPhoneConfig config, string userAgent = null)
        {
            return CreateSoftPhone(
                config.IPAddress.ToString(),
                config.RTPPortMin,
                config.RTPPortMax,
                config.IsFixIP,
                userAgent
            );
        }

        public static ISoftPhone CreateSoftPhone(IPAddress localAddress, int minPort, int maxPort, string userAgent = null)
        {
            return CreateSoftPhone(localAddress.ToString(), minPort, maxPort, true, userAgent);
        }

        public static ISoftPhone CreateSoftPhone(string localAddress, int minPort, int maxPort, string userAgent = null)
        {
            return CreateSoftPhone(localAddress, minPort, maxPort, true, userAgent);
        }

        public static ISoftPhone CreateSoftPhone(int minPort, int maxPort, string userAgent = null)
        {
            // An empty address with isFixedIP false means no fixed IP: CheckLocalAddress passes
            // the address through unchanged and transports are registered on all local addresses.
            return CreateSoftPhone(string.Empty, minPort, maxPort, false, userAgent);
        }

        private static ISoftPhone CreateSoftPhone(string localAddress, int minPort, int maxPort, bool isFixedIP, string userAgent = null)
        {
            // Equal bounds are allowed. For example, 5000 to 5000 passes this check, while 5001 to
            // 5000 throws.
            if (minPort > maxPort)
            {
                throw new VoIPException(10001, "The minPort cannot be higher than the maximumPort.");
            }
            if (LicenseManager.Instance.LicenseType == ProductLicenseType.Expired)
            {
                throw new LicenseException(30005, "VoIP SDK trial period has expired.");
            }
            // Only the address is compared. A second call with the same address but different
            // ports or user agent gets the existing phone. The first call always builds, because
            // the cache starts as null and even "" differs from null.
            if (_instance != null && _ipAddress == localAddress)
            {
                return _instance;
            }
            // The caller's raw string is kept for the cache key and for the SetFixLocalIP
            // decision, while localAddress becomes the resolved form.
            string providedLocalIP = localAddress;
            localAddress = CheckLocalAddress(localAddress, isFixedIP);
            DependencyContainer container = CreateDependencyGraph(minPort, maxPort, userAgent);
            RegisterTransportFactories(container, localAddress, isFixedIP);
            // A non-empty address is fixed on the SIP client factory even when the config path
            // passed IsFixIP as false. In that case localAddress is still the unresolved string.
            if (!string.IsNullOrEmpty(providedLocalIP))
            {
                container.Resolve<ISIPClientFactory>().SetFixLocalIP(localAddress);
            }
            _instance = new ProtectedSoftPhone(new NewSoftphone(container), container.Resolve<PhoneLineContainer>());
            // Cached only once the phone for this address exists.
            _ipAddress = providedLocalIP;
            return _instance;
        }

        internal static string CheckLocalAddress(string localAddress, bool isFixedIP)
        {
            if (!isFixedIP)
            {
                return localAddress;
            }
            List<IPAddress> localAddresses = NetworkAddressHelper.GetAddressList();
            if (string.IsNullOrEmpty(localAddress))
            {
                throw new VoIPException(10000, "Local address cannot be null.");
            }

            // Resolution is attempted up to 5 times, stopping at the first non-null endpoint. If
            // all 5 attempts fail, an invalid-address exception is thrown.
            int tries = 5;
            IPEndPoint localEP = null;
            while (tries-- > 0)
            {
                localEP = IPEndPointResolver.CreateIPEndPoint(localAddress);
                if (localEP != null)
                {
                    //success
                    break;
                }
            }
            if (localEP == null)
            {
                throw new VoIPException(10000, "Invalid local address." + localAddress);
            }
            string resolvedLocalAddress = localEP.Address.ToString();
            // Addresses are matched by their string form, so the resolved value must print exactly
            // like one in the interface list.
            if (!localAddresses.Any(localIP => localIP.ToString() == resolvedLocalAddress))
            {
                throw new VoIPException(10000, "Invalid local address." + resolvedLocalAddress);
            }
            return resolvedLocalAddress;
        }

        private static void RegisterTransportFactories(DependencyContainer container, string localAddress, bool isFixedIP)
        {
             if (!isFixedIP)
            {
                List<IPAddress> addresses = GetAddressList();
                foreach (IPAddress ip in addresses)
                {
                    RegisterTransportFactory(container, ip.ToString());
                }
            }
            else
            {
                RegisterTransportFactory(container, localAddress);
            }

        }

        /// <summary>
        /// Each address gets all three transports, so in non-fixed mode a host with n addresses
        /// ends up with 3n factories.
        /// </summary>
        private static void RegisterTransportFactory(DependencyContainer container, string localAddress)
        {
            TransportFactoryManager tfm = container.Resolve<TransportFactoryManager>();
            tfm.AddTransportFactory(localAddress, TransportType.Udp);
            tfm.AddTransportFactory(localAddress, TransportType.Tcp);
            tfm.AddTransportFactory(localAddress, TransportType.Tls);
        }

        private static DependencyContainer CreateDependencyGraph(int minPort, int maxPort, string userAgent = null)
        {
            // A null or empty user agent is replaced by a fixed default with the SDK version
            // appended. The svn string is always derived from the same version.
            if (string.IsNullOrEmpty(userAgent))
            {
                userAgent = "Linksys/SPA941-" + VersionHelper.GetSDKVersionString();
            }
            string svn = "Ozeki call v" + VersionHelper.GetSDKVersionString();
            SoftphoneDependencyGraph graph = new SoftphoneDependencyGraph();
            return graph.CreateDependencyContainer(minPort, maxPort, userAgent, svn, AuthenticationScheme.DigestMD5);
        }

        public static IPAddress GetLocalIP()
        {
            return NetworkAddressHelper.GetLocalIP();
        }

        public static List<IPAddress> GetAddressList()
        {
            return NetworkAddressHelper.GetAddressList();
        }
    }
}
