/*
 * Settings for one inbound address: the fallback header and the call properties for display, user
 * and host.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    internal class InboundMappingParams
    {
        public SIPAddress DefaultValue { get; set; }
        public CallProperty DisplayField { get; set; }
        public CallProperty UserField { get; set; }
        public CallProperty HostField { get; set; }
        public bool AddParams { get; set; }

        public InboundMappingParams()
        {
            AddParams = true;
        }
    }
}
