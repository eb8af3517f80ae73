using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Implement security transformations based on cryptographic context
    /// </summary>
    internal class SRTPCrypto : IRTPCrypto
    {
        SRTPEngine engineDecoder = null;
        SRTPEngine engineEncoder = null;

        /// <summary>
        /// Gets or sets cryptography parameters for encoding
        /// </summary>
        public CryptoDescription EncoderCryptoDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets cryptography parameters for decoding
        /// </summary>
        public CryptoDescription DecoderCryptoDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new SRTPCrypto instance
        /// </summary>
        /// <param name="encoder">parameters for encoding</param>
        /// <param name="decoder">parameters for decoding</param>
        public SRTPCrypto(CryptoDescription encoder, CryptoDescription decoder)
        {
            EncoderCryptoDescription = encoder;
            DecoderCryptoDescription = decoder;
            engineDecoder = new SRTPEngine(DecoderCryptoDescription.SrtpCryptoSuite, DecoderCryptoDescription.CryptoKeyParam);
            engineEncoder = new SRTPEngine(EncoderCryptoDescription.SrtpCryptoSuite, EncoderCryptoDescription.CryptoKeyParam);
        }

        /// <summary>
        /// Encrypts a packet
        /// </summary>
        /// <param name="packet">packet to be encrypted</param>
        /// <returns>encrypted packet</returns>
        public RTPPacket Encrypt(RTPPacket packet)
        {
            return engineEncoder.EncodeRTPPacket(packet);
        }

        /// <summary>
        /// Decrypts a packet
        /// </summary>
        /// <param name="packet">packet to be decrypted</param>
        /// <returns>decrypted packet</returns>
        public RTPPacket Decrypt(RTPPacket packet)
        {
            return engineDecoder.DecodeRTPPacket(packet);
        }
    }
}
