using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Specifies security parameters to be used in a session
    /// </summary>
    public class SRTPPolicy
    {
        /// <summary>
        /// Gets the algorithm used in encryption
        /// </summary>
        public SRTPEncryptAlogirthm EncryptionAlgorithm { get; private set; }

        /// <summary>
        /// Gets the algorithm used in message integrity <see cref="Ozeki.Common.SRTPAuthentication"/>
        /// </summary>
        public SRTPAuthentication AuthenticationType { get; private set; }

        /// <summary>
        /// Gets the length of the encryption key
        /// </summary>
        public int EncKeyLength { get; private set; }

        /// <summary>
        /// Gets the length of the authentication key
        /// </summary>
        public int AuthKeyLength { get; private set; }

        /// <summary>
        /// Gets the length of the authentication tag
        /// </summary>
        public int AuthTagLength { get; private set; }

        /// <summary>
        /// Gets the length of the salt key
        /// </summary>
        public int SaltKeyLength { get; private set; }

        /// <summary>
        /// Creates an SRTP policy
        /// </summary>
        /// <param name="algorithm">encryption algorithm</param>
        /// <param name="authentication">authentication tools</param>
        /// <param name="encKeyLength">length of the encryption key</param>
        /// <param name="authKeyLength">length of the authentication key</param>
        /// <param name="authTagLength">length of the authentication tag</param>
        /// <param name="saltKeyLength">length of the salt key</param>
        public SRTPPolicy(SRTPEncryptAlogirthm algorithm,
                            SRTPAuthentication authentication,
                            int encKeyLength,
                            int authKeyLength, 
                            int authTagLength, 
                            int saltKeyLength)
        {
            EncryptionAlgorithm = algorithm;
            AuthenticationType = authentication;
            EncKeyLength = encKeyLength;
            AuthKeyLength = authKeyLength;
            AuthTagLength = authTagLength;
            SaltKeyLength = saltKeyLength;
        }
    }
}
