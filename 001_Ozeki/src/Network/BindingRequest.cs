/*
 * Wraps a Binding request in either classic STUN or current STUN framing. The parameterless
 * constructor passes true and so picks classic STUN.
 */
namespace Ozeki.Network 
{
    public class BindingRequest : StunContext
    {
        private readonly MessageProtocol _protocol;

        public BindingRequest() : this(true)
        { }
        
        /// <param name="isClassicSTUNRequest">Is a classic STUN request.</param>
        public BindingRequest(bool isClassicSTUNRequest)
        {
            _protocol = isClassicSTUNRequest ? MessageProtocol.ClassicSTUN : MessageProtocol.STUN;
            this.Request = new StunMessage(_protocol, MessageType.BindingRequest);
        }
    }
}
