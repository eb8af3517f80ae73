// Stand-in for the Android API: Java.Security.IPublicKey.
namespace Java.Security
{
    public interface IPublicKey
    {
        /// <summary>
        /// The key in its standard encoding (X.509 SubjectPublicKeyInfo DER).
        /// </summary>
        byte[] GetEncoded();
    }
}
