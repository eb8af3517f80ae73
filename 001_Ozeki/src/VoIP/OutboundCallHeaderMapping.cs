/*
 * Concurrent dictionary of outbound mappings keyed by SIP field. Each field takes its value from
 * one call property or a custom string. OutboundCallHeaderMapper calls GetValue for each header
 * part, and a null result means the part is unmapped, so the mapper uses its default.
 */
using System.Collections.Concurrent;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a collection of mappings for outbound SIP calls.
    /// </summary>
    public class OutboundCallHeaderMapping : IOutboundCallHeaderMapping
    {
        private ConcurrentDictionary<SIPMappingField, SIPHeaderMapping> _mappings;

        public OutboundCallHeaderMapping()
        {
            _mappings = new ConcurrentDictionary<SIPMappingField, SIPHeaderMapping>();
        }

        public bool AddMapping(SIPHeaderMapping mapping)
        {
            // Keyed by SIPField, unlike the inbound table. One call property may feed several
            // fields, but each field has one source, and a duplicate field returns false.
            return _mappings.TryAdd(mapping.SIPField, mapping);
        }

        public bool AddOrUpdateMapping(SIPHeaderMapping mapping)
        {
            return _mappings.AddOrUpdate(mapping.SIPField, mapping, (o, n) => mapping) != null;
        }

        public bool RemoveMapping(SIPHeaderMapping mapping)
        {
            SIPHeaderMapping removedMapping;
            return _mappings.TryRemove(mapping.SIPField, out removedMapping);
        }

        public SIPHeaderMapping GetMapping(SIPMappingField sipField)
        {
            SIPHeaderMapping mapping;
            _mappings.TryGetValue(sipField, out mapping);
            return mapping;
        }

        /// <summary>
        /// Each mapping is cloned, so changing a clone's CustomValue leaves this table unchanged.
        /// </summary>
        public OutboundCallHeaderMapping Clone()
        {
            var clone = new OutboundCallHeaderMapping();

            foreach (var mapping in _mappings.Values)
            {
                clone.AddMapping(mapping.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Modified is true whenever a mapping exists, even if the resolved value is null, as for a
        /// caller without a display name.
        /// </summary>
        public CallHeaderMappingResult GetValue(SIPMappingField field, InviteArgs args)
        {
            var csipHeaderMapping = this.GetMapping(field);
            if (csipHeaderMapping == null) return null;

            return new CallHeaderMappingResult
            {
                Modified = true,
                Value = GetValue(csipHeaderMapping, args)
            };
        }

        /// <summary>
        /// CustomValue returns the configured string. Caller and called properties read
        /// args.CallerID or args.Dialed, using Address for host-port. Other properties yield null.
        /// </summary>
        private string GetValue(SIPHeaderMapping mapping, InviteArgs args)
        {
            switch (mapping.CallProperty)
            {
                case CallProperty.CustomValue:
                    return mapping.CustomValue;
                case CallProperty.CallerDisplayName:
                    return args.CallerID.DisplayName;
                case CallProperty.CallerID:
                    return args.CallerID.UserName;
                case CallProperty.CallerHostPort:
                    return args.CallerID.Address;
                case CallProperty.CalledDisplayName:
                    return args.Dialed.DisplayName;
                case CallProperty.CalledNumber:
                    return args.Dialed.UserName;
                case CallProperty.CalledHostPort:
                    return args.Dialed.Address;
                default:
                    return null;
            }
        }
    }
}
