/*
 * Describes one SRTP crypto suite: its algorithm choices, its key, salt and tag lengths in bits,
 * and its lifetime values.
 */
using Ozeki.Common;
using System;

namespace Ozeki.Common {
    public class SRTPCryptoSuite {
        public string Type { get; set; }
        public SRTPEncryptAlogirthm EncryptionAlgorithm { get; set; }
        public SRTPAuthentication HashAlgoritm { get; set; }
        public int EncKeyLength { get; set; }
        public int SaltKeyLength { get; set; }
        public int SrtpAuthTagLength { get; set; }
        public int SrtcpAuthTagLength { get; set; }
        public int SrtpAuthKeyLength { get; set; }
        public int SrtcpAuthKeyLength { get; set; }
        public Int64 SrtpLifetime { get; set; }
        public Int64 SrtcpLifetime { get; set; }

        /// <summary>
        /// True only for AES counter mode with HMAC-SHA1 authentication. Suites built as
        /// Unsupported, or with any other algorithm, report false.
        /// </summary>
        public bool IsSupported {
            get {
                if (this.EncryptionAlgorithm != SRTPEncryptAlogirthm.Aes_CM) {
                    return false;
                }
                if (this.HashAlgoritm != SRTPAuthentication.HMAC_SHA1_Authentication) {
                    return false;
                }
                return true;
            }
        }
    }
}
