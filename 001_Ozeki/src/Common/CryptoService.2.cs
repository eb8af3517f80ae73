/*
 * Creates a 2048-bit RSA key pair as XML strings and hands out crypto method objects built either
 * from that pair or from keys the caller supplies.
 */
namespace Ozeki.Common
{
	using System.Security.Cryptography;

	public class CryptoService
	{
		private RSAKeys _keys;
		private const int KeySize = 2048;

		/// <summary>
		/// Constructor.
		/// </summary>
		public CryptoService()
		{
			// Each service instance generates its own key pair, which the parameterless
			// CreateCryptoMethod then uses.
			_keys = GenerateRSAKeys();
		}

		#region Create keys

		public RSAKeys GenerateRSAKeys()
		{
			RSAKeys result = new RSAKeys(string.Empty, string.Empty);

			using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider(KeySize))
			{
				result.PublicKey = provider.ToXmlString(false);
				// ToXmlString(true) includes the private parameters, while false exports only the
				// public ones.
				result.PrivateKey = provider.ToXmlString(true);
			}

			if (string.IsNullOrEmpty(result.PublicKey) || string.IsNullOrEmpty(result.PrivateKey))
			{
				return null;
			}

			return result;
		}

		#endregion

		public ICryptoMethod CreateCryptoMethod()
		{
			return CreateCryptoMethod(_keys);
		}

		/// <summary>
		/// Create cryptographic method object. This object is needed for encoding and
		/// decoding.
		/// </summary>
		public ICryptoMethod CreateCryptoMethod(RSAKeys keys)
		{
			// Returns null instead of throwing when the keys object or either key string is
			// missing, so callers must check the result.
			if (keys == null || string.IsNullOrEmpty(keys.PublicKey) || string.IsNullOrEmpty(keys.PrivateKey))
			{
				return null;
			}

			return CryptoMethodFactory.GetCryptoMethod(KeySize, keys.PublicKey, keys.PrivateKey);
		}
	}
}
