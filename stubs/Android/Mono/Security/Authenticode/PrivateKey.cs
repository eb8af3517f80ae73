// Stand-in for Mono.Security: Mono.Security.Authenticode.PrivateKey, an RSA key saved as a PVK file.
using System.IO;
using System.Security.Cryptography;

namespace Mono.Security.Authenticode
{
    public class PrivateKey
    {
        const uint Magic = 0xb0b5f11e;
        const uint KeyTypeExchange = 1;

        public RSA RSA { get; set; }

        /// <summary>
        /// Writes the unencrypted PVK file: its header, then the key as a PRIVATEKEYBLOB.
        /// </summary>
        public void Save(string filename)
        {
            byte[] blob;
            using (var csp = new RSACryptoServiceProvider())
            {
                csp.ImportParameters(RSA.ExportParameters(true));
                blob = csp.ExportCspBlob(true);
            }

            using (var writer = new BinaryWriter(File.Open(filename, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(Magic);
                writer.Write(0u);
                writer.Write(KeyTypeExchange);
                writer.Write(0u);
                writer.Write(0u);
                writer.Write((uint)blob.Length);
                writer.Write(blob);
            }
        }
    }
}
