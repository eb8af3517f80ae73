/*
 * Holds an RSA key pair as strings, settable only inside the assembly; both default to empty.
 */
namespace Ozeki.Common {
    public class RSAKeys {
        internal string PrivateKey { get; set; }

        internal string PublicKey { get; set; }

        internal RSAKeys(string privateKey = "", string publicKey = "") {
            PrivateKey = privateKey;
            PublicKey = publicKey;
        }
    }
}
