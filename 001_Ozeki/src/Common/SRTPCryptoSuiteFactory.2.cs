/*
 * Keeps a registry of SRTP crypto suite factories keyed by name, plus an ordered preference list.
 * Names are upper-cased on registration and on lookup, so lookups ignore case. The constructor
 * registers six AES_CM/HMAC_SHA1 suites and prefers the two 128-bit ones. CreateCryptoSuite turns
 * a suite name into a fresh SRTPCryptoSuite and falls back to an Unsupported placeholder for
 * unknown names.
 */
namespace Ozeki.Common
{
	using System.Collections.Generic;
	using System.Collections.Concurrent;

	public delegate SRTPCryptoSuite CreateCryptoSuiteDelegate();

	public class SRTPCryptoSuiteFactory : ISRTPCryptoSuiteFactory
	{
		/// <summary>
		/// Keys are always upper-case invariant strings, because AddCryptoSuite upper-cases them.
		/// </summary>
		private ConcurrentDictionary<string, CreateCryptoSuiteDelegate> _cryptoSuiteFactories;
		private List<string> _preferredCryptoSuites;

		/// <summary>
		/// The getter returns the stored list itself.
		/// </summary>
		public IEnumerable<string> PreferredCryptoSuites
		{
			get { return _preferredCryptoSuites; }
			// Setting replaces the whole list and keeps only names that are already registered, in
			// the order given.
			set { SetPreferredCryptoSuites(value); }
		}

		public SRTPCryptoSuiteFactory()
		{
			_cryptoSuiteFactories = new ConcurrentDictionary<string, CreateCryptoSuiteDelegate>();
			_preferredCryptoSuites = new List<string>();

			AddDefaults();
		}

		public bool AddCryptoSuite(string cryptoSuite, CreateCryptoSuiteDelegate factory)
		{
			// TryAdd returns false and keeps the existing factory when the name, ignoring case, is
			// already registered, so this method cannot override the defaults.
			return _cryptoSuiteFactories.TryAdd(cryptoSuite.ToUpperInvariant(), factory);
		}

		public SRTPCryptoSuite CreateCryptoSuite(string cryptoSuite)
		{
			if (string.IsNullOrEmpty(cryptoSuite))
			{
				// A null or empty name gives null, unlike an unknown name, which is handled below.
				return null;
			}

			// Upper-casing matches the stored keys, so "aes_cm_128_hmac_sha1_80" resolves to the
			// default 128-bit suite.
			cryptoSuite = cryptoSuite.ToUpperInvariant();

			CreateCryptoSuiteDelegate factory;
			_cryptoSuiteFactories.TryGetValue(cryptoSuite, out factory);

			if (factory != null)
			{
				// Each call runs the factory, so every caller gets its own suite object.
				return factory.Invoke();
			}

			// An unknown name gets a suite typed Unknown whose IsSupported is false, rather than
			// null.
			return Create_Unsupported();
		}

		private void SetPreferredCryptoSuites(IEnumerable<string> list)
		{
			_preferredCryptoSuites = new List<string>();

			foreach (string item in list)
			{
				// The check uses each name exactly as given, so only upper-case names that match
				// the stored keys are kept. A lower-case spelling of a registered suite is
				// dropped.
				if (_cryptoSuiteFactories.ContainsKey(item))
				{
					_preferredCryptoSuites.Add(item);
				}
			}
		}

		private void AddDefaults()
		{
			AddCryptoSuite("AES_CM_128_HMAC_SHA1_80", Create_AES_CM_128_HMAC_SHA1_80);
			AddCryptoSuite("AES_CM_128_HMAC_SHA1_32", Create_AES_CM_128_HMAC_SHA1_32);
			AddCryptoSuite("AES_CM_192_HMAC_SHA1_80", Create_AES_CM_192_HMAC_SHA1_80);
			AddCryptoSuite("AES_CM_192_HMAC_SHA1_32", Create_AES_CM_192_HMAC_SHA1_32);
			AddCryptoSuite("AES_CM_256_HMAC_SHA1_80", Create_AES_CM_256_HMAC_SHA1_80);
			AddCryptoSuite("AES_CM_256_HMAC_SHA1_32", Create_AES_CM_256_HMAC_SHA1_32);

			// The 80-bit tag variant is listed first, so it also comes first in
			// PreferredCryptoSuites.
			var preferredSuites = new List<string>() { "AES_CM_128_HMAC_SHA1_80", "AES_CM_128_HMAC_SHA1_32" };
			SetPreferredCryptoSuites(preferredSuites);
		}

		public SRTPCryptoSuite Create_Unsupported()
		{
			return new SRTPCryptoSuite
			{
				Type = "Unknown",
				EncryptionAlgorithm = SRTPEncryptAlogirthm.Unsupported,
				HashAlgoritm = SRTPAuthentication.Unsupported
			};
		}

		public SRTPCryptoSuite Create_AES_CM_128_HMAC_SHA1_80()
		{
			return new SRTPCryptoSuite
			{
				Type = "AES_CM_128_HMAC_SHA1_80",
				EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
				HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,
				EncKeyLength = 128,
				SaltKeyLength = 112,
				SrtpAuthTagLength = 80,
				SrtcpAuthTagLength = 80,
				SrtpAuthKeyLength = 160,
				SrtcpAuthKeyLength = 160,
				SrtpLifetime = 281474976710656, // 2^48
				SrtcpLifetime = 2147483648      // 2^31
			};
		}

		public SRTPCryptoSuite Create_AES_CM_128_HMAC_SHA1_32()
		{
			// Differs from the _80 suite only in its 32-bit SRTP tag, while the SRTCP tag stays at
			// 80 bits.
			return new SRTPCryptoSuite
			{
				Type = "AES_CM_128_HMAC_SHA1_32",
				EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
				HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,
				EncKeyLength = 128,
				SaltKeyLength = 112,
				SrtpAuthTagLength = 32,
				SrtcpAuthTagLength = 80,
				SrtpAuthKeyLength = 160,
				SrtcpAuthKeyLength = 160,
				SrtpLifetime = 281474976710656, // 2^48
				SrtcpLifetime = 2147483648      // 2^31
			};
		}

		public SRTPCryptoSuite Create_AES_CM_192_HMAC_SHA1_80()
		{
			// The 192-bit and 256-bit suites use a 2^31 SRTP lifetime instead of 2^48. The salt
			// stays at 112 bits for every suite.
			return new SRTPCryptoSuite
			{
				Type = "AES_CM_192_HMAC_SHA1_80",
				EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
				HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,
				EncKeyLength = 192,
				SaltKeyLength = 112,
				SrtpAuthTagLength = 80,
				SrtcpAuthTagLength = 80,
				SrtpAuthKeyLength = 160,
				SrtcpAuthKeyLength = 160,
				SrtpLifetime = 2147483648,  // 2^31
				SrtcpLifetime = 2147483648  // 2^31
			};
		}

		public SRTPCryptoSuite Create_AES_CM_192_HMAC_SHA1_32()
		{
			return new SRTPCryptoSuite
			{
				Type = "AES_CM_192_HMAC_SHA1_32",
				EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
				HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,
				EncKeyLength = 192,
				SaltKeyLength = 112,
				SrtpAuthTagLength = 32,
				SrtcpAuthTagLength = 80,
				SrtpAuthKeyLength = 160,
				SrtcpAuthKeyLength = 160,
				SrtpLifetime = 2147483648,  // 2^31
				SrtcpLifetime = 2147483648  // 2^31
			};
		}

		public SRTPCryptoSuite Create_AES_CM_256_HMAC_SHA1_80()
		{
			return new SRTPCryptoSuite
			{
				Type = "AES_CM_256_HMAC_SHA1_80",
				EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
				HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,
				EncKeyLength = 256,
				SaltKeyLength = 112,
				SrtpAuthTagLength = 80,
				SrtcpAuthTagLength = 80,
				SrtpAuthKeyLength = 160,
				SrtcpAuthKeyLength = 160,
				SrtpLifetime = 2147483648,   // 2^31
				SrtcpLifetime = 2147483648   // 2^31
			};
		}

		public SRTPCryptoSuite Create_AES_CM_256_HMAC_SHA1_32()
		{
			return new SRTPCryptoSuite
			{
				Type = "AES_CM_256_HMAC_SHA1_32",
				EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM,
				HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication,
				EncKeyLength = 256,
				SaltKeyLength = 112,
				SrtpAuthTagLength = 32,
				SrtcpAuthTagLength = 80,
				SrtpAuthKeyLength = 160,
				SrtcpAuthKeyLength = 160,
				SrtpLifetime = 2147483648,   // 2^31
				SrtcpLifetime = 2147483648   // 2^31
			};
		}
	}
}
