// Stand-in for the Android API: Java.Security.Cert.CertificateFactory, X.509 (DER or PEM) through .NET.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Java.Security.Cert
{
    public class CertificateFactory : Java.Lang.Object
    {
        CertificateFactory()
        {
        }

        public static CertificateFactory GetInstance(string type)
        {
            // Java throws CertificateException for other types, not NotSupportedException.
            if (type != "X.509")
                throw new NotSupportedException("CertificateFactory " + type);
            return new CertificateFactory();
        }

        public Certificate GenerateCertificate(Stream inStream)
        {
            using (var buffer = new MemoryStream())
            {
                inStream.CopyTo(buffer);
                return new X509Certificate(X509CertificateLoader.LoadCertificate(buffer.ToArray()));
            }
        }
    }
}
