using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// Certificate helpers.
    /// </summary>
    public static class OzCertGenerator
    {
        /// <summary>
        /// Gives the certificate the private key, where the platform lets a certificate take one
        /// (.NET does not: there the certificate stays without it).
        /// </summary>
        public static void SetPrivateKey(X509Certificate2 cert, AsymmetricAlgorithm privateKey)
        {
            try
            {
                if (privateKey != null)
                    cert.PrivateKey = privateKey;
            }
            catch (PlatformNotSupportedException)
            {
            }
        }
    }
}
