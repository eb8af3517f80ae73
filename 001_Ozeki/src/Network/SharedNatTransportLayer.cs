/*
 * Adapts an INatTransport to the NAT transport layer: outgoing messages go through
 * SendStunRequest, and incoming STUN byte packets are parsed, logged and raised as MessageReceived
 * for the layer's subscriber.
 */
using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    class SharedNatTransportLayer : AbstractNatTransportLayer
    {
        private INatTransport _transport;

        public SharedNatTransportLayer(IPEndPoint localEndPoint, INatTransport transport)
            : base(localEndPoint)
        {
            _transport = transport;
            _transport.StunPacketReceived += new EventHandler<GenericEventArgs<byte[]>>(Transport_StunPacketReceived);
        }

        public override void SendMessage(StunMessage request)
        {
            _transport.SendStunRequest(request);
        }

        private void Transport_StunPacketReceived(object sender, GenericEventArgs<byte[]> e)
        {
            var message = StunMessage.Parse(e.Item);
            // A packet that does not parse is logged as ASCII text and dropped without raising the
            // event.
            if (message == null)
            {
                // log error
                var packetString = System.Text.Encoding.ASCII.GetString(e.Item);
                LogManager.LogWithCode(Logger, 40205, packetString);
                return;
            }

            // log success
            LogManager.LogWithCode(Logger, 40204, message.TransactionIdString);

            // Raise event
            OnMessageReceived(message);
        }

        public override void Close()
        {
            // Unsubscribing stops further packets from raising MessageReceived; the underlying
            // transport stays open.
            _transport.StunPacketReceived -= Transport_StunPacketReceived;
        }
    }
}
