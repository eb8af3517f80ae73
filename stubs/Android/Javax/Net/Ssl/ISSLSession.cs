// Stand-in for the Android API: Javax.Net.Ssl.ISSLSession (only named by IHostnameVerifier).
namespace Javax.Net.Ssl
{
    public interface ISSLSession
    {
    }
}
