using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Encryption key attribute with the tag, crypto suite, key parameters and optional session
    /// parameters. The printed value is composed once in the constructor, so later changes to the
    /// properties do not alter the printed line.
    /// </summary>
    public class CryptoAttribute : SDPAttribute
    {
        /// <summary>
        /// Gets or sets the tag value of the sdp parameter.
        /// </summary>
        public UInt32 Tag { get; set; }

        /// <summary>
        /// Gets or sets the crypto suite used during the session.
        /// </summary>
        public string CryptoSuite { get; set; }

        /// <summary>
        /// Gets or sets the sdp key parameters.
        /// </summary>
        public string KeyParams { get; set; }

        /// <summary>
        /// Gets or sets the session parameters.
        /// </summary>
        public string SessionParams { get; set; }

        public CryptoAttribute() : base()
        {
        }

        public CryptoAttribute(UInt32 tag, string cyptoSuite, string keyParams, string sessionParams = "")
            : base(SDPAttributeType.Crypto, 
                    "crypto", 
                    string.Format("{0} {1} {2} {3}", tag, cyptoSuite, keyParams, sessionParams).Trim())
        {
            Tag = tag;
            CryptoSuite = cyptoSuite;
            KeyParams = keyParams;
            SessionParams = sessionParams;
        }
    }
}
