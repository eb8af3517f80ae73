namespace Ozeki.Network
{
    /// <summary>
    /// Interface that defines message serialization and deserialization that provides
    /// messages as well as event of incoming messages
    /// </summary>
    public interface IProtocolHandler
    {
        /// <summary>
        /// Parses STUN packet and creates packet abstraction
        /// </summary>
        /// <param name="packet">Byte array of UDP payload at least 20 bytes long</param>
        /// <param name="unprocessedBytes">Number of bytes not processed in packet abstraction.</param>
        /// <returns>Protocol abstraction of byte array</returns>
        object ParsePacket(byte[] packet, out int unprocessedBytes);

        /// <summary>
        /// Processes STUN message, checks message integrity, deserializes attributes, throws events of messages received
        /// </summary>
        /// <param name="packet">Message abstraction of UDP payload</param>
        void ProcessPacket(object packet);
    }

}
