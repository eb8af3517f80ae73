/*
 * Creates 2048-bit RSA key pairs as XML strings and builds ICryptoMethod instances from them. The
 * constructor generates one pair, which the parameterless CreateCryptoMethod reuses, so every
 * method created that way shares that pair.
 */
using System.Security.Cryptography;

namespace Ozeki.Common {
    public class CryptoService {
        const int KeySize = 2048;
        private RSAKeys _keys;
        public CryptoService() {
            _keys = GenerateRSAKeys();
        }

        public RSAKeys GenerateRSAKeys() {
            var keys = new RSAKeys(string.Empty, string.Empty);
            using (var rsa = new RSACryptoServiceProvider(KeySize)) {
                // false exports only the public parameters; true also includes the private ones.
                keys.PublicKey = rsa.ToXmlString(false);
                keys.PrivateKey = rsa.ToXmlString(true);
            }

            if (string.IsNullOrEmpty(keys.PublicKey) || string.IsNullOrEmpty(keys.PrivateKey)) {
                return null;
            }

            return keys;
        }

        public ICryptoMethod CreateCryptoMethod() {
            return CreateCryptoMethod(_keys);
        }

        public ICryptoMethod CreateCryptoMethod(RSAKeys keys) {
            // Either key being empty yields null rather than a method object.
            if (string.IsNullOrEmpty(keys.PublicKey) || string.IsNullOrEmpty(keys.PrivateKey)) {
                return null;
            }
            return CryptoMethodFactory.GetCryptoMethod(KeySize, keys.PublicKey, keys.PrivateKey);
        }
    }
}
