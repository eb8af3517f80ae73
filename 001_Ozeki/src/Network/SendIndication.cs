/*
 * Builds a TURN Send indication with XOR-PEER-ADDRESS, DATA and FINGERPRINT attributes around a
 * private copy of the payload.
 */
using System;

namespace Ozeki.Network 
{
    internal class SendIndication : StunContext
    {
        private readonly byte[] _data;

        public SendIndication(byte[] data)
        {
            // Copying means later changes to the caller's array do not alter the message. A null
            // data argument throws here at data.Length.
            _data = new byte[data.Length];
            Array.Copy(data, 0, _data, 0, data.Length);
            CreateMessage();
        }

        private void CreateMessage()
        {
            this.Request = new StunMessage(MessageProtocol.TURN, MessageType.SendIndication);
            var xorPeerAttr = new XorPeerAddressAttribute();
            var dataAttr = new DataAttribute {Value = _data};
            var fpAttr = new FingerprintAttribute();
            
            Request.AddAttribute(xorPeerAttr);
            Request.AddAttribute(dataAttr);
            Request.AddAttribute(fpAttr);
        }
    }
}
