// Stand-in for the Android API: Javax.Net.Ssl.IKeyManager (only named by SSLContext.Init).
namespace Javax.Net.Ssl
{
    public interface IKeyManager
    {
    }
}
