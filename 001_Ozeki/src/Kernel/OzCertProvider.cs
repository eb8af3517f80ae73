using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// Reads, writes and copies certificates the way the platform can. A platform installs its own
    /// with SetInstance.
    /// </summary>
    public abstract class OzCertProvider
    {
        public static OzCertProvider Instance { get; private set; }

        protected static void SetInstance(OzCertProvider instance)
        {
            Instance = instance;
        }

        public abstract X509Certificate2 CreateCert(X509Certificate2 cert);
        public abstract X509Certificate2 ReadCertFromFile(string path, string password = "");
        public abstract void ExportCert(X509Certificate2 cert, string path, X509ContentType contentType = X509ContentType.Pfx, string password = "");
        public abstract X509Certificate2 ReadCertFromBytes(byte[] bytes, string password = "");
        public abstract byte[] ExportCertToBytes(X509Certificate2 cert, string password = "");
    }
}
