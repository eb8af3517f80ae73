using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Layer for transporting messages between NAT clients/servers.
    /// </summary>
    internal abstract class AbstractNatTransportLayer : INatTransportLayer
    {
        /// <summary>
        /// Logger of the transport layer.
        /// </summary>
        protected ILog Logger { get; set; }


        /// <summary>
        /// The logger is chosen by local end point, so all layers on the same end point log
        /// together.
        /// </summary>
        protected AbstractNatTransportLayer(IPEndPoint localEndPoint)
        {
            Logger = NatBinding.GetLogger(localEndPoint);
        }

        public event EventHandler<GenericEventArgs<StunMessage>> MessageReceived;

        public abstract void SendMessage(StunMessage request);

        /// <summary>
        /// Parses the specified packet.
        /// </summary>
        /// <param name="packet">Packet containing a stun message.</param>
        protected StunMessage ParsePacket(byte[] packet)
        {
            var stunMessage = StunMessage.Parse(packet);
            if (stunMessage == null)
            {
                // log error
                var packetString = System.Text.Encoding.ASCII.GetString(packet);
                LogManager.LogWithCode(Logger, 40205, packetString);
                return null;
            }
            
            // log success
            LogManager.LogWithCode(Logger, 40204, stunMessage.TransactionIdString);

            return stunMessage;
        }

        protected void OnMessageReceived(StunMessage message)
        {
            // Copies the handler first so a subscriber leaving between the null check and the call
            // cannot cause a null reference.
            var handler = MessageReceived;
            if (handler != null) handler(this, new GenericEventArgs<StunMessage>(message));
        }

        /// <summary>
        /// Closes the transport layer.
        /// </summary>
        public abstract void Close();
    }
}
