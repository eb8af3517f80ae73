/*
 * Builds a TURN CreatePermission request that puts the same peer address into both an
 * XOR-PEER-ADDRESS and an XOR-MAPPED-ADDRESS attribute.
 */
using System.Net;

namespace Ozeki.Network 
{
    internal class CreatePermissionRequest : StunContext
    {
        private readonly IPAddress _xorPeerAddress;

        /// <summary>
        /// With the parameterless constructor _xorPeerAddress stays null, so both attributes get a
        /// null Address.
        /// </summary>
        public CreatePermissionRequest()
        {
            CreateMessage();
        }

        public CreatePermissionRequest(IPAddress xorPeerAddress)
        {
            _xorPeerAddress = xorPeerAddress;
            CreateMessage();
        }

        private void CreateMessage()
        {
            this.Request = new StunMessage(MessageProtocol.TURN, MessageType.CreatePermissionRequest);
            var xorPeerAttr = new XorPeerAddressAttribute { Address = _xorPeerAddress };
            var xorMappedAttr = new XorMappedAddressAttribute { Address = _xorPeerAddress };
            
            Request.AddAttribute(xorPeerAttr);
            Request.AddAttribute(xorMappedAttr);
        }

        /// <summary>
        /// Adds nothing to the base handling, which marks success, records any mapped address and
        /// raises Finished.
        /// </summary>
        protected override void SuccessfulResponse()
        {
            base.SuccessfulResponse();
        }
    }
}
