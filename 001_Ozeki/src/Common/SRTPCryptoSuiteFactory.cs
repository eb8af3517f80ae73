/*
 * Keeps a registry that maps SRTP crypto suite names to creation delegates, plus an ordered list
 * of preferred names. The constructor registers six AES counter mode suites and prefers the two
 * 128-bit ones. Names are stored in upper case, so AddCryptoSuite and CreateCryptoSuite match
 * regardless of case. CreateCryptoSuite builds a new suite object on each call and falls back to
 * an Unsupported suite for unknown names. The preferred list keeps only names already registered,
 * so suites must be added before they are listed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.Common {
    public class SRTPCryptoSuiteFactory : ISRTPCryptoSuiteFactory {
        /// <summary>
        /// Keys are upper-case suite names. ConcurrentDictionary lets TryAdd and TryGetValue run
        /// without extra locking.
        /// </summary>
        private ConcurrentDictionary<string, CreateCryptoSuiteDelegate> _cryptoSuiteFactories;
        private List<string> _preferredCryptoSuites;

        /// <summary>
        /// The getter returns the live internal list. Assigning filters the given names against the
        /// registry and replaces the list, keeping their order and any duplicates.
        /// </summary>
        public IEnumerable<string> PreferredCryptoSuites {
            get {
                return _preferredCryptoSuites;
            }
            set {
                SetPreferredCryptoSuites(value);
            }
        }

        public SRTPCryptoSuiteFactory() {
            _cryptoSuiteFactories = new ConcurrentDictionary<string, CreateCryptoSuiteDelegate>();
            _preferredCryptoSuites = new List<string>();
            AddDefaults();
        }

        public bool AddCryptoSuite(string cryptoSuite, CreateCryptoSuiteDelegate factory) {
            // TryAdd keeps the first registration. A second call with the same name, in any case,
            // returns false and leaves the existing factory in place.
            return _cryptoSuiteFactories.TryAdd(cryptoSuite.ToUpperInvariant(), factory);
        }

        public SRTPCryptoSuite CreateCryptoSuite(string cryptoSuite) {
            if (string.IsNullOrEmpty(cryptoSuite)) {
                return null;
            }
            // The lookup ignores case because keys were upper-cased when added, so
            // aes_cm_128_hmac_sha1_80 finds the default 128-bit suite.
            cryptoSuite = cryptoSuite.ToUpperInvariant();
            CreateCryptoSuiteDelegate factory;
            _cryptoSuiteFactories.TryGetValue(cryptoSuite, out factory);
            // A name with no entry, or one registered with a null delegate, gives the Unsupported
            // suite rather than null. Only null or empty input returns null.
            if (factory != null) {
                return factory();
            }
            return Create_Unsupported();
        }

        private void SetPreferredCryptoSuites(IEnumerable<string> list) {
            // A new list replaces the old one, so a list returned earlier by the getter no longer
            // reflects the current setting.
            _preferredCryptoSuites = new List<string>();
            foreach (string item in list) {
                // The name is checked exactly as given against the upper-case keys, so a
                // lower-case name such as aes_cm_128_hmac_sha1_80 is dropped without notice.
                if (_cryptoSuiteFactories.ContainsKey(item)) {
                    _preferredCryptoSuites.Add(item);
                }
            }
        }

        private void AddDefaults() {
            AddCryptoSuite("AES_CM_128_HMAC_SHA1_80", Create_AES_CM_128_HMAC_SHA1_80);
            AddCryptoSuite("AES_CM_128_HMAC_SHA1_32", Create_AES_CM_128_HMAC_SHA1_32);
            AddCryptoSuite("AES_CM_192_HMAC_SHA1_80", Create_AES_CM_192_HMAC_SHA1_80);
            AddCryptoSuite("AES_CM_192_HMAC_SHA1_32", Create_AES_CM_192_HMAC_SHA1_32);
            AddCryptoSuite("AES_CM_256_HMAC_SHA1_80", Create_AES_CM_256_HMAC_SHA1_80);
            AddCryptoSuite("AES_CM_256_HMAC_SHA1_32", Create_AES_CM_256_HMAC_SHA1_32);

            // Listed in order of preference. Both names were registered just above, so both pass
            // the filter.
            var preferred = new List<string>
            {
                "AES_CM_128_HMAC_SHA1_80",
                "AES_CM_128_HMAC_SHA1_32"
            };
            SetPreferredCryptoSuites(preferred);
        }

        /// <summary>
        /// Type is Unknown and both algorithms are Unsupported, so IsSupported is false; all
        /// lengths and lifetimes stay 0.
        /// </summary>
        public SRTPCryptoSuite Create_Unsupported() {
            return new SRTPCryptoSuite {
                Type = "Unknown",
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Unsupported,
                HashAlgoritm = SRTPAuthentication.Unsupported
            };
        }

        /// <summary>
        /// Lengths are in bits: a 128-bit key (16 bytes), a 112-bit salt (14 bytes), 160-bit auth
        /// keys (20 bytes) and 80-bit tags (10 bytes). Math.Pow(2, 48) is 281474976710656, which a
        /// double holds exactly, so the long cast loses nothing.
        /// </summary>
        public SRTPCryptoSuite Create_AES_CM_128_HMAC_SHA1_80() {
            var temp = new SRTPCryptoSuite {
                Type = "AES_CM_128_HMAC_SHA1_80",
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,

                EncKeyLength = 128,
                SaltKeyLength = 112,
                SrtpAuthTagLength = 80,
                SrtcpAuthTagLength = 80,
                SrtpAuthKeyLength = 160,
                SrtcpAuthKeyLength = 160,
                SrtpLifetime = (long)Math.Pow(2, 48),
                SrtcpLifetime = (long)Math.Pow(2, 31)
            };
            return temp;
        }

        /// <summary>
        /// Differs from the _80 suite only in its 32-bit SRTP tag (4 bytes); the SRTCP tag stays 80
        /// bits.
        /// </summary>
        public SRTPCryptoSuite Create_AES_CM_128_HMAC_SHA1_32() {
            var temp = new SRTPCryptoSuite {
                Type = "AES_CM_128_HMAC_SHA1_32",
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,

                EncKeyLength = 128,
                SaltKeyLength = 112,
                SrtpAuthTagLength = 32,
                SrtcpAuthTagLength = 80,
                SrtpAuthKeyLength = 160,
                SrtcpAuthKeyLength = 160,
                SrtpLifetime = (long)Math.Pow(2, 48),
                SrtcpLifetime = (long)Math.Pow(2, 31)
            };
            return temp;
        }

        /// <summary>
        /// Uses a 192-bit key (24 bytes). Unlike the 128-bit suites, SrtpLifetime here is 2^31
        /// rather than 2^48.
        /// </summary>
        public SRTPCryptoSuite Create_AES_CM_192_HMAC_SHA1_80() {
            var temp = new SRTPCryptoSuite {
                Type = "AES_CM_192_HMAC_SHA1_80",
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,

                EncKeyLength = 192,
                SaltKeyLength = 112,
                SrtpAuthTagLength = 80,
                SrtcpAuthTagLength = 80,
                SrtpAuthKeyLength = 160,
                SrtcpAuthKeyLength = 160,
                SrtpLifetime = (long)Math.Pow(2, 31),
                SrtcpLifetime = (long)Math.Pow(2, 31)
            };
            return temp;
        }

        /// <summary>
        /// Pairs the 192-bit key with a 32-bit SRTP tag; the SRTCP tag and the lifetimes match the
        /// _80 variant.
        /// </summary>
        public SRTPCryptoSuite Create_AES_CM_192_HMAC_SHA1_32() {
            var temp = new SRTPCryptoSuite {
                Type = "AES_CM_192_HMAC_SHA1_32",
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,

                EncKeyLength = 192,
                SaltKeyLength = 112,
                SrtpAuthTagLength = 32,
                SrtcpAuthTagLength = 80,
                SrtpAuthKeyLength = 160,
                SrtcpAuthKeyLength = 160,
                SrtpLifetime = (long)Math.Pow(2, 31),
                SrtcpLifetime = (long)Math.Pow(2, 31)
            };
            return temp;
        }

        /// <summary>
        /// Uses a 256-bit key (32 bytes); the other values are as in the 192-bit _80 suite.
        /// </summary>
        public SRTPCryptoSuite Create_AES_CM_256_HMAC_SHA1_80() {
            var temp = new SRTPCryptoSuite {
                Type = "AES_CM_256_HMAC_SHA1_80",
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,

                EncKeyLength = 256,
                SaltKeyLength = 112,
                SrtpAuthTagLength = 80,
                SrtcpAuthTagLength = 80,
                SrtpAuthKeyLength = 160,
                SrtcpAuthKeyLength = 160,
                SrtpLifetime = (long)Math.Pow(2, 31),
                SrtcpLifetime = (long)Math.Pow(2, 31)
            };
            return temp;
        }

        /// <summary>
        /// Pairs the 256-bit key with a 32-bit SRTP tag; the SRTCP tag remains 80 bits.
        /// </summary>
        public SRTPCryptoSuite Create_AES_CM_256_HMAC_SHA1_32() {
            var temp = new SRTPCryptoSuite {
                Type = "AES_CM_256_HMAC_SHA1_32",
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,

                EncKeyLength = 256,
                SaltKeyLength = 112,
                SrtpAuthTagLength = 32,
                SrtcpAuthTagLength = 80,
                SrtpAuthKeyLength = 160,
                SrtcpAuthKeyLength = 160,
                SrtpLifetime = (long)Math.Pow(2, 31),
                SrtcpLifetime = (long)Math.Pow(2, 31)
            };
            return temp;
        }
    }
}
