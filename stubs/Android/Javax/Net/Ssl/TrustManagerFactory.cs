// Stand-in for the Android API: Javax.Net.Ssl.TrustManagerFactory, trusting the certificates of a KeyStore.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Java.Security;

namespace Javax.Net.Ssl
{
    public class TrustManagerFactory : Java.Lang.Object
    {
        public static string DefaultAlgorithm => "PKIX";

        List<X509Certificate2> _trusted = new List<X509Certificate2>();

        TrustManagerFactory()
        {
        }

        public static TrustManagerFactory GetInstance(string algorithm)
        {
            // Any algorithm name is accepted, unlike Java.
            return new TrustManagerFactory();
        }

        /// <summary>
        /// Java takes a null KeyStore to mean the system CAs; here null throws.
        /// </summary>
        public void Init(KeyStore ks)
        {
            _trusted = new List<X509Certificate2>(ks.Certificates);
        }

        public ITrustManager[] GetTrustManagers()
        {
            return new ITrustManager[] { new TrustManager(_trusted) };
        }

        internal sealed class TrustManager : Java.Lang.Object, ITrustManager
        {
            internal IList<X509Certificate2> Trusted { get; }

            public TrustManager(IList<X509Certificate2> trusted)
            {
                Trusted = trusted;
            }
        }
    }
}
