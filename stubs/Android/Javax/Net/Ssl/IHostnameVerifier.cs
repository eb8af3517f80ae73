// Stand-in for the Android API: Javax.Net.Ssl.IHostnameVerifier.
namespace Javax.Net.Ssl
{
    public interface IHostnameVerifier
    {
        /// <summary>
        /// True when the server may be trusted under that host name. The stand-in passes a null session.
        /// </summary>
        bool Verify(string hostname, ISSLSession session);
    }
}
