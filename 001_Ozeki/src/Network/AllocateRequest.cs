/*
 * Builds a TURN Allocate request with LIFETIME, REQUESTED-TRANSPORT and FINGERPRINT attributes, in
 * that order. The constructors only prepare Request and do not send it.
 */
namespace Ozeki.Network 
{
    internal class AllocateRequest : StunContext
    {
        private readonly uint _lifeTime;
        
        /// <summary>
        /// The parameterless form leaves _lifeTime at 0, so the LIFETIME attribute carries 0.
        /// </summary>
        public AllocateRequest() 
        {
            CreateMessage();
        }

        public AllocateRequest(uint lifeTime)
        {
            _lifeTime = lifeTime;
            CreateMessage();
        }

        private void CreateMessage()
        {
            this.Request = new StunMessage(MessageProtocol.TURN, MessageType.AllocateRequest);
            var lifeTimeAttr = new LifetimeAttribute{ Value = _lifeTime };
            var transportAttr = new RequestedTransportAttribute();
            var fpAttr = new FingerprintAttribute();

            Request.AddAttribute(lifeTimeAttr);
            Request.AddAttribute(transportAttr);
            Request.AddAttribute(fpAttr);
        }
    }
}
