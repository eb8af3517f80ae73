// Stand-in for Mono.Security: Mono.Security.X509.PKCS12, a PKCS#12 (PFX) container read and written
// with BouncyCastle.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Mono.Security.X509
{
    public class PKCS12
    {
        readonly List<(X509Certificate Certificate, IDictionary Attributes)> _certificates = new List<(X509Certificate, IDictionary)>();
        readonly List<(AsymmetricAlgorithm Key, IDictionary Attributes)> _keys = new List<(AsymmetricAlgorithm, IDictionary)>();

        public PKCS12()
        {
        }

        public PKCS12(byte[] data) : this(data, null)
        {
        }

        /// <summary>
        /// Reads the certificates of the container (those of key entries first).
        /// </summary>
        public PKCS12(byte[] data, string password)
        {
            var store = new Pkcs12StoreBuilder().Build();
            if (!string.IsNullOrEmpty(password))
                store.Load(new MemoryStream(data), password.ToCharArray());
            else
            {
                // No password: an unprotected container, or one protected with the empty password.
                try { store.Load(new MemoryStream(data), null); }
                catch (IOException) { store.Load(new MemoryStream(data), new char[0]); }
            }
            // No keys are read here, unlike Mono's class, which also fills its Keys list.
            foreach (string alias in store.Aliases)
            {
                if (store.IsKeyEntry(alias))
                {
                    foreach (var entry in store.GetCertificateChain(alias))
                        Certificates.Add(new X509Certificate(entry.Certificate.GetEncoded()));
                }
            }
            foreach (string alias in store.Aliases)
            {
                if (store.IsCertificateEntry(alias))
                    Certificates.Add(new X509Certificate(store.GetCertificate(alias).Certificate.GetEncoded()));
            }
        }

        /// <summary>
        /// Null (or never set) writes an unprotected container.
        /// </summary>
        public string Password { get; set; }

        public List<X509Certificate> Certificates { get; } = new List<X509Certificate>();

        /// <summary>
        /// Attributes: attribute id (e.g. PKCS9.localKeyId) → list of byte[] values.
        /// </summary>
        public void AddCertificate(X509Certificate cert, IDictionary attributes)
        {
            Certificates.Add(cert);
            _certificates.Add((cert, attributes));
        }

        public void AddPkcs8ShroudedKeyBag(AsymmetricAlgorithm aa, IDictionary attributes)
        {
            _keys.Add((aa, attributes));
        }

        /// <summary>
        /// The container: each key with the certificates, or the certificates alone.
        /// </summary>
        public byte[] GetBytes()
        {
            var store = new Pkcs12StoreBuilder().Build();
            var parser = new X509CertificateParser();
            var entries = new List<X509CertificateEntry>();
            foreach (var (certificate, attributes) in _certificates)
                entries.Add(new X509CertificateEntry(parser.ReadCertificate(certificate.RawData), toBagAttributes(attributes)));

            for (int i = 0; i < _keys.Count; i++)
            {
                // Only RSA keys work here, since the cast fails for others; Mono's class also
                // takes DSA keys.
                var key = DotNetUtilities.GetRsaKeyPair((RSA)_keys[i].Key).Private;
                store.SetKeyEntry("key" + i, new AsymmetricKeyEntry(key, toBagAttributes(_keys[i].Attributes)), entries.ToArray());
            }
            if (_keys.Count == 0)
            {
                for (int i = 0; i < entries.Count; i++)
                    store.SetCertificateEntry("cert" + i, entries[i]);
            }

            using (var output = new MemoryStream())
            {
                store.Save(output, Password?.ToCharArray(), new SecureRandom());
                return output.ToArray();
            }
        }

        static IDictionary toBagAttributes(IDictionary attributes)
        {
            var result = new Hashtable();
            foreach (DictionaryEntry attribute in attributes)
            {
                foreach (byte[] value in (IEnumerable)attribute.Value)
                    result[(string)attribute.Key] = new DerOctetString(value);
            }
            return result;
        }
    }
}
