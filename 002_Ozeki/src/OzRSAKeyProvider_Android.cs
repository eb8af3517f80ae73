/*
 * Generates an RSA key pair with Java's KeyPairGenerator at the requested size. Private keys come
 * out as PKCS#8 and public keys as X.509 SubjectPublicKeyInfo, the standard Java encodings.
 * TakeOver registers it as the shared provider.
 */
namespace Ozeki
{
	using Java.Security;
	using System.Security.Cryptography;

	public class OzRSAKeyProvider_Android : OzRSAKeyProvider
	{
		public override void GenerateRSAKeys(int keysize, out byte[] privKey, out byte[] pubKey)
		{
            KeyPairGenerator keyGen = KeyPairGenerator.GetInstance("RSA");
            keyGen.Initialize(keysize);
            KeyPair keyPair = keyGen.GenerateKeyPair();
            privKey = keyPair.Private.GetEncoded();
            pubKey = keyPair.Public.GetEncoded();
        }

		public static new void TakeOver()
		{
			SetInstance(new OzRSAKeyProvider_Android());
		}
	}
}
