/*
 * Keeps one depacketizer per transport, made by a factory resolved from the dependency container
 * when the transport is added. Callers get the registered depacketizer, or the factory's default
 * when none is registered. Entries sit in a concurrent map keyed by transport info, and clearing
 * swaps in a fresh map.
 */
using System.Collections.Concurrent;

using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SIPDepacketizerContainer
    {
        private ConcurrentDictionaryEx<TransportInfo, ISIPDepacketizer> depacketizers;
        private SIPDepacketizerFactory factory;

        public SIPDepacketizerContainer(DependencyContainer container)
        {
            depacketizers = new ConcurrentDictionaryEx<TransportInfo, ISIPDepacketizer>();
            factory = container.Resolve<SIPDepacketizerFactory>();
        }

        /// <summary>
        /// An unregistered transport still gets a usable depacketizer, the factory default, never a
        /// lookup failure.
        /// </summary>
        public ISIPDepacketizer GetDepacketizer(TransportInfo info)
        {
            ISIPDepacketizer depacketizer;
            if (depacketizers.TryGetValue(info, out depacketizer))
            {
                return depacketizer;
            }

            return factory.GetDefault();
        }

        /// <summary>
        /// Returns false for null info, when the factory makes nothing for the protocol, or when
        /// the transport is already registered; in that last case the new depacketizer is dropped
        /// and the first one stays.
        /// </summary>
        public bool AddDepacketizer(TransportInfo info)
        {
            if (info == null)
            {
                return false;
            }

            var depacketizer = factory.Create(info.Protocol);
            if (depacketizer == null)
            {
                return false;
            }

            return depacketizers.TryAdd(info, depacketizer);
        }

        public bool RemoveDepacketizer(TransportInfo info)
        {
            if(info == null)
            {
                return false;
            }

            return depacketizers.TryRemove(info);
        }

        public void CleanDepacketizer()
        {
            depacketizers = new ConcurrentDictionaryEx<TransportInfo, ISIPDepacketizer>();
        }

        public bool IsCleared()
        {
            return depacketizers.Count == 0;
        }
    }
}
