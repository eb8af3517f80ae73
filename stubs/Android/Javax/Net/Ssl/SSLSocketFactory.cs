// Stand-in for the Android API: Javax.Net.Ssl.SSLSocketFactory, carrying the trusted certificates to
// HttpsURLConnection.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Javax.Net.Ssl
{
    public class SSLSocketFactory : Java.Lang.Object
    {
        internal IList<X509Certificate2> TrustedCertificates { get; }

        internal SSLSocketFactory(IList<X509Certificate2> trusted)
        {
            TrustedCertificates = new List<X509Certificate2>(trusted);
        }
    }
}
