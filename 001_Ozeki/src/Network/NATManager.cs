/*
 * Maps local endpoints to public addresses according to a NAT configuration. No traversal gives no
 * mapping. Manual traversal uses the configured static address. Other methods go through a
 * traversal method built by the factory. CreateBinding caches one NatBinding per local endpoint,
 * and both creation and removal run under a single lock, so a lookup-then-add cannot interleave
 * with DeleteBinding. GetPublicAddress and BeginDiscover never touch that cache: they build a
 * request sender for a STUN server and run a separate gathering or discovery process each time.
 * IsCleared reports whether every cached binding has been deleted.
 */
using System.Collections.Concurrent;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    public class NatManager : INatManager, IContainerChecker
    {
        public const string DefaultServer = "stun.3cx.com";
        public const string Software = "VoIP SIP SDK";
        public static bool PortRestrictedConeNAT = true;
        /// <summary>
        /// Holds one binding per local endpoint, keyed by IPEndPoint equality, meaning the same
        /// address and port.
        /// </summary>
        private ConcurrentDictionary<IPEndPoint, NatBinding> _bindings;
        private NatRequestSenderFactory _requestSenderFactory;
        /// <summary>
        /// Guards the check-then-add in CreateBinding and the remove-and-close in DeleteBinding.
        /// The concurrent dictionary alone would let two callers create two bindings for the same
        /// endpoint.
        /// </summary>
        private object _sync;
        private TraversalMethodFactory _traversalMethodFactory;

        public NatManager(DependencyContainer container)
        {
            _traversalMethodFactory = container.Resolve<TraversalMethodFactory>();
            _requestSenderFactory = container.Resolve<NatRequestSenderFactory>();
            _bindings = new ConcurrentDictionary<IPEndPoint, NatBinding>();
            _sync = new object();
        }

        public IPEndPoint CreateBinding(IPEndPoint localEndPoint, INatConfiguration natConfig, bool keepAlive)
        {
            // A missing configuration, or the None method, means no binding at all, and this is
            // signalled by returning null.
            if (natConfig == null)
                return null;

            if (natConfig.TraversalMethodType == NatTraversalMethod.None)
                return null;

            // Manual traversal never creates or caches a binding. The endpoint is rebuilt on every
            // call from the static address and the local port.
            if (natConfig.TraversalMethodType == NatTraversalMethod.Manual)
                return GetManualPublicAddress(localEndPoint, natConfig);

            lock (_sync)
            {
                NatBinding binding;
                // An existing binding is reused. If its public endpoint is not yet known, that
                // binding is asked again rather than replaced.
                if (_bindings.TryGetValue(localEndPoint, out binding))
                {
                    if (binding.PublicEndPoint != null)
                        return binding.PublicEndPoint;
                    return binding.GetPublicAddress();
                }

                var traversalMethod = _traversalMethodFactory.Create(localEndPoint, natConfig);
                // When the factory supplies no method, nothing is cached, so a later call for the
                // same endpoint tries again.
                if (traversalMethod == null)
                    return null;

                var newBinding = new NatBinding(localEndPoint, traversalMethod, keepAlive);
                // Inside the lock, no other path in this class can add this key between the lookup
                // above and this TryAdd.
                _bindings.TryAdd(localEndPoint, newBinding);

                // The binding is stored before its address is resolved, so a null result still
                // leaves it cached, and the next call takes the reuse path above.
                return newBinding.GetPublicAddress();
            }
        }

        public void DeleteBinding(IPEndPoint localEndPoint)
        {
            lock (_sync)
            {
                NatBinding binding;
                // An endpoint with no binding is ignored. Closing under the lock keeps
                // CreateBinding from handing out a binding while it is being closed.
                if (_bindings.TryRemove(localEndPoint, out binding))
                    binding.Close();
            }
        }

        /// <summary>
        /// Falls back to the local address at every step that cannot produce a mapping, so a
        /// failure never surfaces as null or as an exception from this method's own checks.
        /// </summary>
        public string GetPublicAddress(string localAddress, INatConfiguration natConfig)
        {
            if (natConfig == null)
                return localAddress;

            if (natConfig.TraversalMethodType == NatTraversalMethod.None)
                return localAddress;

            // Manual traversal with an empty static address falls through to the STUN query below
            // when a server is configured.
            if (natConfig.TraversalMethodType == NatTraversalMethod.Manual && !string.IsNullOrEmpty(natConfig.StaticPublicAddress))
                return natConfig.StaticPublicAddress;

            if (natConfig.StunServer == null)
                return localAddress;

            var sender = _requestSenderFactory.Create(localAddress, natConfig.StunServer.GetTransportAddress());
            if (sender == null)
                return localAddress;

            // The result is not cached, so each call runs a new gathering process.
            var gatherProcess = new PublicIPGatheringProcess(sender);

            var mappedAddress = gatherProcess.GetPublicAddress();

            if (mappedAddress == null)
                return localAddress;

            // Only the IP part is returned. The mapped port is dropped.
            return mappedAddress.Address.ToString();
        }

        /// <summary>
        /// Returns true only when asynchronous discovery has started, and the result then arrives
        /// through callback. An empty server address returns false without invoking callback, while
        /// a failed sender invokes callback with null and then returns false.
        /// </summary>
        public bool BeginDiscover(string localAddress, string stunServerAddress, NatDiscoveryCallback callback)
        {
            if (string.IsNullOrEmpty(stunServerAddress))
                return false;

            var remoteServer = new NatRemoteServer(stunServerAddress);
            var sender = _requestSenderFactory.Create(localAddress, remoteServer.GetTransportAddress());

            if (sender == null)
            {
                callback(null);
                return false;
            }

            var discoveryProcess = new NatDiscoveryProcess(sender, callback);
            discoveryProcess.GetNatInfoAsync();
            return true;
        }

        private IPEndPoint GetManualPublicAddress(IPEndPoint localEndPoint, INatConfiguration natConfig)
        {
            if (natConfig.TraversalMethodType != NatTraversalMethod.Manual)
                return null;

            if (string.IsNullOrEmpty(natConfig.StaticPublicAddress))
                return null;

            return IPEndPointResolver.CreateIPEndPoint(natConfig.StaticPublicAddress, localEndPoint.Port);
        }

        /// <summary>
        /// With AutoDetect set, returns a new configuration that copies the other fields and swaps
        /// in the detected method, leaving the input unchanged. Otherwise the same instance is
        /// returned.
        /// </summary>
        public INatConfiguration AutoDetectNatSettings(IPAddress localAddress, IPAddress remoteAddress, INatConfiguration natConfig)
        {
            if (natConfig.TraversalMethodType == NatTraversalMethod.None)
                return natConfig;

            if (natConfig.AutoDetect)
            {
                var detectedMethod = _traversalMethodFactory.DetectMethod(localAddress, remoteAddress, natConfig);

                return new NatConfiguration
                {
                    AutoDetect = natConfig.AutoDetect,
                    StaticPublicAddress = natConfig.StaticPublicAddress,
                    StunServer = natConfig.StunServer,
                    TraversalMethodType = detectedMethod
                };
            }
            
            return natConfig;
        }
        
        /// <summary>
        /// Checks whether the NAT has been cleared.
        /// </summary>
        /// <returns></returns>
        public bool IsCleared()
        {
            // Only bindings from non-manual CreateBinding calls are counted.
            return _bindings.Count == 0;
        }
    }
}
