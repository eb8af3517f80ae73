/*
 * Checks RSA signatures against one fixed public key. The constructor loads the embedded modulus
 * and exponent into an RSA provider. VerifySignature hashes the signed data with SHA1 and tests
 * the signature against that hash.
 */
using System;
using System.Security.Cryptography;

namespace Ozeki.Common
{
    internal class SecurityManager
    {
        #region private fields

        private readonly RSAParameters rsaKeyInfo = new RSAParameters
        {
            Modulus = Convert.FromBase64String("6r45J9JmmIcJbG8AkhGQONcDb8sUlCFSDeS6K1rCR5VGlfKuyzus8ofWYtEDYja06bGi" +
                                               "dizFdN8Nz9GQU4s1Ow=="),
            Exponent = Convert.FromBase64String("AQAB")
        };
        
        private readonly RSACryptoServiceProvider rsa;

        #endregion
        
        #region public methods

        public SecurityManager()
        {
            rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(rsaKeyInfo);
        }
        
        public bool VerifySignature(byte[] signature, byte[] signedData)
        {
            try
            {
                if (rsa.VerifyData(signedData, "SHA1", signature))
                {
                    return true;
                }
                
                return false;
            }
            catch (Exception)
            {
                // If VerifyData throws, for example on a malformed signature, the caller gets
                // false instead of an exception.
                return false;
            }
        }
        
        #endregion
    }
}
