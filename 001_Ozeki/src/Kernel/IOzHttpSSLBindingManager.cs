using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// Binds HTTPS certificates to the ports the web server listens on.
    /// </summary>
    public interface IOzHttpSSLBindingManager
    {
        void BindSslCertToIPPort(X509Certificate2 cert, IPEndPoint endPoint);
        void DeleteBindings(params IPEndPoint[] ipEndpoints);
        OzSSLBindingInformation ListBindingByEndpoint(IPEndPoint ipPort);
        OzCertificate GetBoundCertByPort(int port);
        OzSSLBindingInformation[] ListBindings();
    }
}
