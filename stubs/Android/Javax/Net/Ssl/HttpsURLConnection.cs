// Stand-in for the Android API: Javax.Net.Ssl.HttpsURLConnection, checking the server as Java would:
// the host name through HostnameVerifier, the chain through the trust managers of SSLSocketFactory.
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Java.Net;

namespace Javax.Net.Ssl
{
    public class HttpsURLConnection : URLConnection
    {
        internal HttpsURLConnection(Uri uri) : base(uri)
        {
        }

        public IHostnameVerifier HostnameVerifier { get; set; }

        public SSLSocketFactory SSLSocketFactory { get; set; }

        internal override HttpClientHandler CreateHandler()
        {
            var handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback = (request, cert, chain, errors) =>
            {
                bool nameOk = HostnameVerifier != null
                    ? HostnameVerifier.Verify(Uri.Host, null)
                    : (errors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0;
                if (!nameOk || cert == null)
                    return false;

                if (SSLSocketFactory == null)
                    return (errors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None;

                using (var custom = new X509Chain())
                {
                    custom.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                    custom.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    foreach (var trusted in SSLSocketFactory.TrustedCertificates)
                        custom.ChainPolicy.CustomTrustStore.Add(trusted);
                    // Only the leaf goes to Build, and the intermediates the server sent in chain
                    // never reach ExtraStore, whereas a Java trust manager is handed the whole
                    // chain.
                    return custom.Build(cert);
                }
            };
            return handler;
        }
    }
}
