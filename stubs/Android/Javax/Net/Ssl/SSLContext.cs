// Stand-in for the Android API: Javax.Net.Ssl.SSLContext.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Java.Security;

namespace Javax.Net.Ssl
{
    public class SSLContext : Java.Lang.Object
    {
        readonly List<X509Certificate2> _trusted = new List<X509Certificate2>();

        SSLContext()
        {
        }

        public static SSLContext GetInstance(string protocol)
        {
            return new SSLContext();
        }

        /// <summary>
        /// Keeps the certificates the trust managers trust; key managers are not used.
        /// </summary>
        public void Init(IKeyManager[] km, ITrustManager[] tm, SecureRandom random)
        {
            _trusted.Clear();
            foreach (var manager in tm)
            {
                if (manager is TrustManagerFactory.TrustManager trustManager)
                    _trusted.AddRange(trustManager.Trusted);
            }
        }

        public SSLSocketFactory SocketFactory => new SSLSocketFactory(_trusted);
    }
}
