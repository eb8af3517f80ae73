// Stand-in for the Android API: Java.Security.Cert.Certificate.
using System.Security.Cryptography.X509Certificates;

namespace Java.Security.Cert
{
    public abstract class Certificate : Java.Lang.Object
    {
        internal X509Certificate2 DotNetCertificate { get; }

        internal Certificate(X509Certificate2 certificate)
        {
            DotNetCertificate = certificate;
        }
    }
}
