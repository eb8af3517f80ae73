/*
 * Transport selector that keeps no mappings: every transport info goes straight to the container,
 * pair additions are ignored and removals always report true.
 */
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SimpleSIPTransportSelector : ISIPTransportSelector
    {
        private ISIPTransportContainer _transportContainer;

        public SimpleSIPTransportSelector(DependencyContainer container)
        {
            _transportContainer = container.Resolve<ISIPTransportContainer>();
        }

        public void AddTransportInfoPair(TransportInfo realTransportInfo, TransportInfo modifiedTransportInfo) { }
        /// <summary>
        /// Reports success so callers treat the pair as gone, though none was ever stored.
        /// </summary>
        public bool RemoveTransportInfoPair(TransportInfo modifiedTransportInfo) { return true; }

        public ITransport GetTransport(TransportInfo transportInfo){ 
            return _transportContainer.GetTransport(transportInfo);
        }
    }
}
