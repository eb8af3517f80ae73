/*
 * Concurrent dictionary of inbound mappings keyed by call property, so each property maps to at
 * most one SIP field. InboundCallHeaderMapper reads it through GetMapping.
 */
using System.Collections.Concurrent;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a collection of mappings for inbound SIP calls.
    /// </summary>
    public class InboundCallHeaderMapping
    {
        private ConcurrentDictionary<CallProperty, SIPHeaderMapping> _mappings;

        public InboundCallHeaderMapping()
        {
            _mappings = new ConcurrentDictionary<CallProperty, SIPHeaderMapping>();
        }

        public bool AddMapping(SIPHeaderMapping mapping)
        {
            // When the property already has a mapping, this returns false and the existing entry
            // stays.
            return _mappings.TryAdd(mapping.CallProperty, mapping);
        }

        public bool AddOrUpdateMapping(SIPHeaderMapping mapping)
        {
            // Replaces any existing entry. AddOrUpdate returns the stored argument, so the result
            // is true whenever mapping is non-null.
            return _mappings.AddOrUpdate(mapping.CallProperty, mapping, (o, n) => mapping) != null;
        }

        public bool RemoveMapping(SIPHeaderMapping mapping)
        {
            SIPHeaderMapping removedMapping;
            // Removal goes by property only, so the stored mapping is dropped even if it differs
            // from the argument.
            return _mappings.TryRemove(mapping.CallProperty, out removedMapping);
        }

        public SIPHeaderMapping GetMapping(CallProperty callProperty)
        {
            SIPHeaderMapping mapping;
            _mappings.TryGetValue(callProperty, out mapping);
            return mapping;
        }

        public InboundCallHeaderMapping Clone()
        {
            var clone = new InboundCallHeaderMapping();

            foreach (var mapping in _mappings.Values)
            {
                clone.AddMapping(mapping.Clone());
            }

            return clone;
        }
    }
}
