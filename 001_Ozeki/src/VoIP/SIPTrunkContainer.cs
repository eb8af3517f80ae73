/*
 * Lock-guarded set of registered SIP trunk extensions, filled and emptied by ExtensionManager and
 * searched by SIPExtensionIdentifier for incoming requests.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    internal class SIPTrunkContainer
    {
        /// <summary>
        /// Being a HashSet, adding the same extension twice makes Add return false.
        /// </summary>
        HashSet<ISIPExtension> _list;
        object _sync;

        public SIPTrunkContainer()
        {
            _list = new HashSet<ISIPExtension>();
            _sync = new object();
        }

        /// <summary>
        /// Add an SIPTrunk extension.
        /// </summary>
        public bool Add(ISIPExtension sipTrunkExtension)
        {
            lock (_sync)
            {
                return _list.Add(sipTrunkExtension);
            }
        }

        /// <summary>
        /// Removes an SIPTrunk extension.
        /// </summary>
        public bool Remove(ISIPExtension sipTrunkExtension)
        {
            lock (_sync)
            {
                return _list.Remove(sipTrunkExtension);
            }
        }

        /// <summary>
        /// A trunk matches when the request comes from the trunk's remote endpoint. Without an
        /// explicit identity that is enough; with one, the request identity must also compare equal
        /// to the trunk's client identity. HashSet order is unspecified, so among several matches
        /// any one may be returned.
        /// </summary>
        public ISIPExtension Get(Request req)
        {
            lock (_sync)
            {
                SIPClientID clientId = SIPClientID.FromRequestUAS(req);

                foreach (var item in _list)
                {
                    if (req.TransportInfo.RemoteEndPoint.Equals(item.InstanceInfo.Transport.RemoteEndPoint))
                    {
                        if (!item.BaseConfig.ExplicitIdentity)
                        {
                            return item;
                        }

                        if (item.ClientID != null && item.ClientID.Identity != null && clientId.Identity.ContactCompare(item.ClientID.Identity))
                        {
                            return item;
                        }
                    }
                }
            }

            return null;
        }
    }
}
