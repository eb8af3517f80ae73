// Stand-in for the Android API: Java.Security.Cert.X509Certificate over .NET's X509Certificate2.
using System.Security.Cryptography.X509Certificates;

namespace Java.Security.Cert
{
    public class X509Certificate : Certificate
    {
        internal X509Certificate(X509Certificate2 certificate) : base(certificate)
        {
        }
    }
}
