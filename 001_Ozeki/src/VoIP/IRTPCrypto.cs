/*
 * Encrypts and decrypts RTP packets, returning a packet from each call.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Media;

    internal interface IRTPCrypto
    {
        RTPPacket Encrypt(RTPPacket packet);

        RTPPacket Decrypt(RTPPacket packet);
    }
}
