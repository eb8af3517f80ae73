// Stand-in for Mono.Security: Mono.Security.X509.X509Certificate, a DER certificate.
namespace Mono.Security.X509
{
    public class X509Certificate
    {
        public X509Certificate(byte[] data)
        {
            RawData = (byte[])data.Clone();
        }

        public byte[] RawData { get; }
    }
}
