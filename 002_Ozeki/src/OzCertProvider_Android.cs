/*
 * Android certificate provider that builds PKCS#12 containers through Mono.Security.
 * MonoGeneratePfxFile is the shared path: CreateCert, Pfx export and ExportCertToBytes all go
 * through it. Reading from a file uses the framework constructor. Reading from bytes goes through
 * Mono's PKCS12 and keeps only the first certificate.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Mono.Security.X509;
using System.Collections;

namespace Ozeki
{
	/// <summary>
	/// Specific implementation of <see cref="OzCertProvider"/> class.
	/// </summary>
	public class OzCertProvider_Android : OzCertProvider
	{
		public static void TakeOver()
		{
            SetInstance(new OzCertProvider_Android());
        }

		public override X509Certificate2 CreateCert(X509Certificate2 cert)
		{

			// Round-trips the certificate through a generated PFX and keeps the raw data of
			// certificate 0. That raw data has no private key, so the next line attaches the
			// input's key again.
			X509Certificate2 monoNewCert = new X509Certificate2(new PKCS12(MonoGeneratePfxFile(cert)).Certificates[0].RawData);

            OzCertGenerator.SetPrivateKey(monoNewCert, cert.PrivateKey);

            return monoNewCert;
        }

		public override X509Certificate2 ReadCertFromFile(string path, string password = "")
		{
			return new X509Certificate2(path, password);
		}

		public override void ExportCert(X509Certificate2 cert, string path, X509ContentType contentType = X509ContentType.Pfx, string password = "")
		{
			// Pfx goes through the Mono path and Cert becomes PEM text. Every other content type
			// falls back to the framework's own Export.
			switch (contentType)
			{
				case X509ContentType.Pfx:
					OzCertIO.SaveCertToFile(MonoGeneratePfxFile(cert, password), path);
					break;

				case X509ContentType.Cert:
                    OzCertIO.SaveCertToFile(ExportToPEM(cert), path);
					break;

				default:
                    OzCertIO.SaveCertToFile(cert.Export(contentType, password), path);
					break;
			}
		}

		/// <summary>
		/// Wraps the DER bytes as base64 between BEGIN and END CERTIFICATE lines, breaking lines as
		/// InsertLineBreaks does. The text is returned as UTF-8 bytes.
		/// </summary>
		static byte[] ExportToPEM(X509Certificate2 cert)
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("-----BEGIN CERTIFICATE-----");
			builder.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
			builder.AppendLine("-----END CERTIFICATE-----");
			return Encoding.UTF8.GetBytes(builder.ToString());
		}

		static byte[] MonoGeneratePfxFile(X509Certificate2 cert, string password = null)
		{
            // Turns an empty password into null, so the default "" of the callers and an explicit
            // null give the same container.
            if (password == "")
            {
                password = null;
            }
            System.Security.Cryptography.RSA rsaPrivateKey = null;
            System.Security.Cryptography.RSA privKey = cert.PrivateKey as System.Security.Cryptography.RSA;
            // Only an RSA private key is included. With any other key, the container holds the
            // certificate alone.
            if (privKey != null)
            {
                // Takes the RSA object from the public key and imports the full private parameters
                // into it (ExportParameters(true)). That object then goes into the shrouded key
                // bag.
                rsaPrivateKey = cert.PublicKey.Key as System.Security.Cryptography.RSA;
                System.Security.Cryptography.RSAParameters parameters = privKey.ExportParameters(true);
                rsaPrivateKey.ImportParameters(parameters);
            }

            PKCS12 p12 = new PKCS12
            {
                Password = password
            };
            // One attribute table carries the localKeyId, and both the certificate bag and the key
            // bag use it. The two bags therefore share the same id.
            ArrayList list = new ArrayList
            {
                new byte[] { 1, 0, 0, 0 }
            };

            Hashtable attributes = new Hashtable(1)
            {
                { PKCS9.localKeyId, list }
            };

            // Converts the certificate to Mono's X509Certificate from its DER export, because
            // PKCS12.AddCertificate needs that type.
            var monoCert = new global::Mono.Security.X509.X509Certificate(cert.Export(X509ContentType.Cert));
            p12.AddCertificate(monoCert, attributes);
            if (rsaPrivateKey != null)
            {
                p12.AddPkcs8ShroudedKeyBag(rsaPrivateKey, attributes);
            }

            return p12.GetBytes();

        }

        public override X509Certificate2 ReadCertFromBytes(byte[] bytes, string password = "")
		{
			// Only the first certificate's raw data is kept, so any private key in the container
			// is not returned.
			return new X509Certificate2(new global::Mono.Security.X509.PKCS12(bytes, password).Certificates[0].RawData);
		}

		public override byte[] ExportCertToBytes(X509Certificate2 cert, string password = "")
		{
			return MonoGeneratePfxFile(cert, password);
        }
	}
}
