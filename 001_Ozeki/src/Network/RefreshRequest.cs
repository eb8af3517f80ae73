/*
 * Builds a TURN Refresh request with LIFETIME and FINGERPRINT attributes. The parameterless
 * constructor uses LifetimeAttribute._DEFAULT_LIFETIME as the lifetime.
 */
using System;

namespace Ozeki.Network 
{
    internal class RefreshRequest : StunContext
    {
        private readonly UInt32 _lifeTime;

        public RefreshRequest()
            : this(LifetimeAttribute._DEFAULT_LIFETIME)
        {
            CreateMessage();
        }

        public RefreshRequest(UInt32 lifeTime)
        {
            _lifeTime = lifeTime;
            CreateMessage();
        }

        private void CreateMessage()
        {
            this.Request = new StunMessage(MessageProtocol.TURN, MessageType.RefreshRequest);
            var lifeTimeAttr = new LifetimeAttribute { Value = _lifeTime };
            var fpAttr = new FingerprintAttribute();

            Request.AddAttribute(lifeTimeAttr);
            Request.AddAttribute(fpAttr);
        }

        /// <summary>
        /// Adds nothing to the base handling, which sets Succeeded, records any mapped or relayed
        /// address and raises Finished.
        /// </summary>
        protected override void SuccessfulResponse()
        {
            base.SuccessfulResponse();
        }
    }
}
