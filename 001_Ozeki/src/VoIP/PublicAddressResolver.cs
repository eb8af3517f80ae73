/*
 * Caches public addresses that a NAT manager resolves, keyed by local address, and answers lookups
 * from the NAT configuration first, falling back to that cache. QueryPublicAddresses fills the
 * cache and GetPublicIP only reads it, so for automatic traversal a lookup gives null until a
 * query has stored an address for that local address.
 */
namespace Ozeki.VoIP
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    public class PublicAddressResolver : Ozeki.Network.IPublicAddressResolver
    {
        private Ozeki.Network.INatManager _natManager;
        private ConcurrentDictionary<string, string> _publicIPs;
        private object _sync;
        private bool _queryInProgress;
        
        public PublicAddressResolver(Ozeki.Common.DependencyContainer container)
        {
            _natManager = container.Resolve<Ozeki.Network.INatManager>();
            _publicIPs = new ConcurrentDictionary<string, string>();
            _sync = new object();
        }

        public void QueryPublicAddresses(IEnumerable<string> localAddresses, Ozeki.Network.INatConfiguration natConfig)
        {
            lock (_sync)
            {
                if (_queryInProgress)
                {
                    return;
                }
                _queryInProgress = true;
                try
                {
                foreach (var address in localAddresses)
                {
                    var publicIP = _natManager.GetPublicAddress(address, natConfig);
                    // A null result stores nothing, so an address that was cached earlier keeps
                    // its last value.
                    if (publicIP != null)
                    {
                        _publicIPs.AddOrUpdate(address, publicIP, (key, oldValue) => publicIP);
                    }
                }
                }
                finally
                {
                    // Runs even if GetPublicAddress throws, so later queries still run.
                    _queryInProgress = false;
                }
            }
        }


        public string GetPublicIP(string localAddress, string remoteAddress, Ozeki.Network.INatConfiguration natConfig)
        {
            if (natConfig == null)
            {
                return localAddress;
            }
            if (natConfig.TraversalMethodType == Ozeki.Network.NatTraversalMethod.None)
            {
                return localAddress;
            }
            // Manual traversal with an empty static address falls through to the cache lookup
            // below.
            if (natConfig.TraversalMethodType == Ozeki.Network.NatTraversalMethod.Manual && !string.IsNullOrEmpty(natConfig.StaticPublicAddress))
            {
                return natConfig.StaticPublicAddress;
            }
            string calleePublicIP;
            // On a miss TryGetValue sets calleePublicIP to null, which is returned.
            _publicIPs.TryGetValue(localAddress, out calleePublicIP);
            return calleePublicIP;
        }
    }
}
