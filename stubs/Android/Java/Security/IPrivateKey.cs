// Stand-in for the Android API: Java.Security.IPrivateKey.
namespace Java.Security
{
    public interface IPrivateKey
    {
        /// <summary>
        /// The key in its standard encoding (PKCS#8 DER for RSA).
        /// </summary>
        byte[] GetEncoded();
    }
}
