// Stand-in for the Android API: Javax.Net.Ssl.ITrustManager.
namespace Javax.Net.Ssl
{
    public interface ITrustManager
    {
    }
}
