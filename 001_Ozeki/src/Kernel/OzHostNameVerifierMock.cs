using Javax.Net.Ssl;

namespace Ozeki
{
    /// <summary>
    /// A host name verifier that accepts every host name, so that the program's self-generated
    /// certificate is accepted whatever address the server is reached at.
    /// </summary>
    public class OzHostNameVerifierMock : Java.Lang.Object, IHostnameVerifier
    {
        public bool Verify(string hostname, ISSLSession session)
        {
            return true;
        }
    }
}
