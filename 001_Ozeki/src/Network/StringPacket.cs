using System.Text;

namespace Ozeki.Network
{
    /// <summary>
    /// Represents a packet sent over UDP
    /// </summary>
    public sealed class StringPacket : IPacket
    {
        /// <summary>
        /// The text is encoded on every Bytes read, so each read returns a new array.
        /// </summary>
        private readonly string Message;

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public StringPacket(string m)
        {
            Message = m;
        }

        /// <summary>
        /// Gets the bytes of this packet
        /// </summary>
        public byte[] Bytes
        {
            // UTF-8, e.g. "é" becomes 2 bytes; a null message makes this throw.
            get { return Encoding.UTF8.GetBytes(Message); }
        }
    }
}
