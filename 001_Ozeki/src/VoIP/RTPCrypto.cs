/*
 * Implements IRTPCrypto as a pass-through: Encrypt and Decrypt return the same packet unchanged.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Media;

    internal class RTPCrypto : IRTPCrypto
    {
        public RTPPacket Encrypt(RTPPacket packet)
        {
            return packet;
        }

        public RTPPacket Decrypt(RTPPacket packet)
        {
            return packet;
        }
    }
}
