using System;
using System.Text;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Based on RFC4568 presents a combination of key methods and crypto suites for media encoding.
    /// </summary>
    public class MediaCryptoKeyParam
    {
        private const string keymethod = "inline";
        /// <summary>
        /// The key used for encoding.
        /// </summary>
        public byte[] Key
        {
            get; set;
        }

        /// <summary>
        /// The lifetime of the key.
        /// </summary>
        public int Lifetime
        {
            get; set;
        }

        /// <summary>
        /// The master key identifier.
        /// </summary>
        public int Mki
        {
            get; set;
        }

        /// <summary>
        /// The length of the master key identifier.
        /// </summary>
        public int MkiLength
        {
            get; set;
        }

        /// <summary>
        /// Creates a new object based on the string representation of it.
        /// </summary>
        /// <param name="keyParam">The string to create the object from.</param>
        /// <exception cref="System.ArgumentException">Will be thrown when the unknown key method in keyparam.</exception>
        public MediaCryptoKeyParam(string keyParam)
        {
            if (!keyParam.StartsWith("inline:"))
            {
                throw new System.ArgumentException("Unknown key method in <" + keyParam + ">");
            }

            // This skips "inline:", which is the key method plus its colon (6 + 1 characters).
            keyParam = keyParam.Substring(keymethod.Length + 1);
            var parts = keyParam.Split('|');

            // base64 encoded key
            this.Key = System.Convert.FromBase64String(parts[0]);
            if (Key.Length == 0)
            {
                throw new System.ArgumentException("Key must be present");
            }

            int idx = 1;

            // lifetime
            if (parts.Length > 1 && !parts[1].Contains(":"))
            {
                if (parts[1].StartsWith("2^"))
                {
                    // The form "2^n" becomes 2 to the power n. For example "2^20" gives 1048576;
                    // results of 2^31 and above do not fit in int.
                    Lifetime = (int)System.Math.Pow(2, double.Parse(parts[1].Substring(2)));
                }
                else
                {
                    Lifetime = int.Parse(parts[1]);
                }
                idx++;
            }

            // MKI
            if (parts.Length > idx && parts[idx].Contains(":"))
            {
                string[] tokens = parts[idx].Split(':');
                Mki = int.Parse(tokens[0]);
                MkiLength = int.Parse(tokens[1]);
                if (MkiLength < 1 || MkiLength > 128)
                {
                    throw new System.ArgumentException("mki length must be in range 1..128 inclusive");
                }
            }
        }

        /// <summary>
        /// Creates a new object based on its members.
        /// </summary>
        /// <param name="key">The key used for encoding.</param>
        /// <param name="lifetime">The lifetime of the key.</param>
        /// <param name="mki">The master key identifier.</param>
        /// <param name="mkilength">The length of the master key identifier.</param>
        public MediaCryptoKeyParam(byte[] key, int lifetime, int mki, int mkilength)
        {
            this.Key = key;
            this.Lifetime = lifetime;
            this.Mki = mki;
            this.MkiLength = mkilength;
        }

        /// <summary>
        /// Encodes the object to string.
        /// </summary>
        /// <returns>The encoded object.</returns>
        public string Encode()
        {
            var str = new StringBuilder();
            str.Append(keymethod);
            str.Append(':');
            str.Append(System.Convert.ToBase64String(Key));

            // A lifetime of zero or less is left out, so it is not preserved when the string is
            // encoded and parsed again.
            if (Lifetime > 0)
            {
                str.Append('|');
                str.Append(Lifetime);
            }

            // MKI is written only when its length is positive, matching the 1 to 128 range that
            // the parser checks.
            if (MkiLength > 0)
            {
                str.Append('|');
                str.Append(Mki);
                str.Append(':');
                str.Append(MkiLength);
            }

            return str.ToString();
        }
    }
}
