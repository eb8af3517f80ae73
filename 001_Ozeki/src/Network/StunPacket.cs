namespace Ozeki.Network
{
    /// <summary>
    /// Holds a byte array represending a STUN message.
    /// </summary>
    public class StunPacket : IPacket
    {
        /// <summary>
        /// Byte array representing the STUN message.
        /// </summary>
        public byte[] Bytes { get; private set; }

        /// <summary>
        /// Constructs a StunPacket.
        /// </summary>
        /// <param name="message">STUN messages that should be converted to bytes.</param>
        public StunPacket(StunMessage message)
        {
            // The message is turned into bytes once, here; later changes to the message do not
            // reach this packet.
            Bytes = message.GetBytes();
        }

        /// <summary>
        /// Constructs a StunPacket.
        /// </summary>
        /// <param name="bytes">Byte array representing a STUN message.</param>
        public StunPacket(byte[] bytes)
        {
            // The array is stored without copying, so the caller must not change it afterwards.
            Bytes = bytes;
        }
    }
}
