/*
 * Settings for one outbound header. DisplayField is nullable because the Request-URI has no
 * display part, and AddParams defaults to true.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{

    internal class OutboundMappingParams
    {
        public SIPAddress DefaultValue { get; set; }
        public SIPMappingField? DisplayField { get; set; }
        public SIPMappingField UserField { get; set; }
        public SIPMappingField HostField { get; set; }
        public bool IsOptionalHeader { get; set; }
        public bool AddParams { get; set; }

        public OutboundMappingParams()
        {
            AddParams = true;
        }
    }
}
