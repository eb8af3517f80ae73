using System.Collections.Concurrent;

using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SIPTransportSelector : ISIPTransportSelector
    {
        private ISIPTransportContainer _transportContainer;
        private ConcurrentDictionary<TransportInfo, TransportInfo> _transportInfoPair;

        public SIPTransportSelector(DependencyContainer container)
        {
            _transportContainer = container.Resolve<ISIPTransportContainer>();
            _transportInfoPair = new ConcurrentDictionary<TransportInfo, TransportInfo>();
        }

        public void AddTransportInfoPair(TransportInfo realTransportInfo, TransportInfo modifiedTransportInfo)
        {
            if (realTransportInfo.LocalEndPoint.Address.ToString() != ("0.0.0.0"))
            {
                return;
            }

            // Keyed by the modified info so GetTransport can translate it; an existing key keeps
            // its first real info.
            _transportInfoPair.TryAdd(modifiedTransportInfo, realTransportInfo);
        }

        public bool RemoveTransportInfoPair(TransportInfo modifiedTransportInfo)
        {
            TransportInfo realTransportInfo;
            return _transportInfoPair.TryRemove(modifiedTransportInfo, out realTransportInfo);
        }

        /// <summary>
        /// Unmapped infos go straight to the container, so callers need not know whether a pair was
        /// ever added.
        /// </summary>
        public ITransport GetTransport(TransportInfo transportInfo)
        {
            TransportInfo realTransportInfo;
            if (_transportInfoPair.TryGetValue(transportInfo, out realTransportInfo))
            {
                return _transportContainer.GetTransport(realTransportInfo);
            }

            return _transportContainer.GetTransport(transportInfo);
        }
    }
}
