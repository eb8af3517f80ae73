using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// A certificate signed by an issuer whose certificate is kept in a file.
    /// </summary>
    public class OzCertificateSigned : OzCertificate
    {
        /// <summary>
        /// The issuer's certificate file.
        /// </summary>
        public class IssuerFile
        {
            public string AbsoluteFilePath { get; set; }
        }

        public IssuerFile Issuer { get; set; }

        public OzCertificateSigned(X509Certificate2 cert) : base(cert)
        {
        }
    }
}
