/*
 * Builds an ICryptoMethod from a key size and RSA XML key strings.
 */
namespace Ozeki.Common
{

	static class CryptoMethodFactory
	{
		internal static ICryptoMethod GetCryptoMethod(int keySize, string publicKey, string privateKey)
		{
			return new CryptoMethod(keySize, publicKey, privateKey);
		}
	}
}
