/*
 * Pairs a local address with an X509 certificate; both are set once in the constructor and are
 * read-only afterwards.
 */
using System.Security.Cryptography.X509Certificates;

namespace Ozeki.VoIP
{
    public class CertificateInfo
    {
        public CertificateInfo(string localAddress, X509Certificate2 certificate)
        {
            this.LocalAddress = localAddress;
            this.Certificate = certificate;
        }

        public string LocalAddress { get; private set; }

        public X509Certificate2 Certificate { get; private set; }
    }
}
