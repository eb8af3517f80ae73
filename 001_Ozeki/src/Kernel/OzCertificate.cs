using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// A certificate the program uses.
    /// </summary>
    public class OzCertificate
    {
        public X509Certificate2 X509Cert { get; }

        public OzCertificate(X509Certificate2 cert)
        {
            X509Cert = cert;
        }
    }
}
