namespace Ozeki
{
    /// <summary>
    /// Makes RSA key pairs: the private key as PKCS#8 and the public key as X.509
    /// SubjectPublicKeyInfo, both DER. A platform installs its own with SetInstance.
    /// </summary>
    public abstract class OzRSAKeyProvider
    {
        public static OzRSAKeyProvider Instance { get; private set; }

        protected static void SetInstance(OzRSAKeyProvider instance)
        {
            Instance = instance;
        }

        public abstract void GenerateRSAKeys(int keysize, out byte[] privKey, out byte[] pubKey);
    }
}
