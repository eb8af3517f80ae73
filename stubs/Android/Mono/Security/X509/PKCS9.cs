// Stand-in for Mono.Security: Mono.Security.X509.PKCS9 (attribute ids).
namespace Mono.Security.X509
{
    public class PKCS9
    {
        public const string localKeyId = "1.2.840.113549.1.9.21";
    }
}
