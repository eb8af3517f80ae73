/*
 * Holds one SRTP crypto attribute of a media channel: its tag, suite name, key parameters and
 * session parameters, and the parsed SRTPCryptoSuite. Parsed remote attributes use the first
 * constructor. The second constructor creates a local attribute with a fresh random key and
 * session parameters set to an empty string. IsSupportedCryptoDescription tells whether both the
 * suite's hash and cipher are known.
 */
using Ozeki.Common;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki.Media
{
    public class CryptoDescription
    {
        /// <summary>
        /// A single cryptographic random generator is shared by every instance to fill new master
        /// keys.
        /// </summary>
        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        public uint Tag { get; set; }

        public string CryptoSuiteString { get; private set; }

        public string KeyParamsString { get; private set; }

        public string SessionParams { get; private set; }

        public MediaCryptoKeyParam CryptoKeyParam { get; private set; }

        public SRTPCryptoSuite SrtpCryptoSuite { get; private set; }

        public CryptoDescription(uint tag, string cryptoSuiteString, string keyParams, string sessionParams, SRTPCryptoSuite cryptoSuite)
        {
            Tag = tag;
            CryptoSuiteString = cryptoSuiteString;
            KeyParamsString = keyParams;
            SessionParams = sessionParams;
            CryptoKeyParam = new MediaCryptoKeyParam(keyParams);
            SrtpCryptoSuite = cryptoSuite;
        }

        public CryptoDescription(uint tag, string cryptoSuiteString, SRTPCryptoSuite cryptoSuite)
        {
            Tag = tag;
            CryptoSuiteString = cryptoSuiteString;
            SrtpCryptoSuite = cryptoSuite;
            SessionParams = string.Empty;
            // The master key and salt come from random bytes. Encode then produces the key-params
            // text, so KeyParamsString and CryptoKeyParam describe the same key.
            CryptoKeyParam = new MediaCryptoKeyParam(GenerateRandomKey(cryptoSuite), 0, 0, 0);
            KeyParamsString = CryptoKeyParam.Encode();
        }

        private byte[] GenerateRandomKey(SRTPCryptoSuite cryptoSuite)
        {
            // Key and salt lengths are in bits and are turned into bytes. For example, 128 + 112
            // bits gives a 30-byte buffer.
            byte[] key = new byte[(cryptoSuite.EncKeyLength + cryptoSuite.SaltKeyLength)/8];
            random.GetBytes(key);
            return key;
        }

        public bool IsSupportedCryptoDescription()
        {
            // A suite is rejected if either its authentication or its encryption algorithm is
            // marked Unsupported.
            if (SrtpCryptoSuite.HashAlgoritm == SRTPAuthentication.Unsupported)
            {
                return false;
            }

            if (SrtpCryptoSuite.EncryptionAlgorithm == SRTPEncryptAlogirthm.Unsupported)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return CryptoSuiteString;
        }
    }
}
