/*
 * Builds a classic STUN Binding request with a CHANGE-REQUEST attribute. The two flags ask the
 * server to reply from a different IP address, a different port, or both.
 */
namespace Ozeki.Network 
{
    internal class NatDiscoveryRequest : StunContext
    {
        private readonly ChangeRequestAttribute _changeRequestAttr;
        
        public NatDiscoveryRequest(bool changeIp, bool changePort)
        {
            this.Request = new StunMessage(MessageProtocol.ClassicSTUN, MessageType.BindingRequest);
            _changeRequestAttr = new ChangeRequestAttribute()
            {
                ChangeIp = changeIp,
                ChangePort = changePort
            };

            Request.AddAttribute(_changeRequestAttr);
        }
    }
}
