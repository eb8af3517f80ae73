// Stand-in for the Android API: Java.Security.KeyStore, an in-memory set of trusted certificates.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Java.Security
{
    public class KeyStore : Java.Lang.Object
    {
        public static string DefaultType => "BKS";

        readonly Dictionary<string, Cert.Certificate> _entries = new Dictionary<string, Cert.Certificate>();

        KeyStore()
        {
        }

        public static KeyStore GetInstance(string type)
        {
            return new KeyStore();
        }

        /// <summary>
        /// Only an empty store (null stream) is made.
        /// </summary>
        public void Load(Stream stream, char[] password)
        {
            _entries.Clear();
        }

        public void SetCertificateEntry(string alias, Cert.Certificate cert)
        {
            _entries[alias] = cert;
        }

        internal IEnumerable<X509Certificate2> Certificates => _entries.Values.Select(c => c.DotNetCertificate);
    }
}
