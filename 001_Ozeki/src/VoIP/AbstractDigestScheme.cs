/*
 * Builds SIP Digest challenges and turns strings into lowercase hex hashes, while subclasses
 * choose the hash algorithm, its advertised name, the extra challenge elements and how credentials
 * are computed. CreateChallenge always lists nonce and realm first, adds a stale flag when asked,
 * then appends the subclass elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki.VoIP
{


    public abstract class AbstractDigestScheme : IDigestScheme
    {



        protected abstract string Algorithm { get; }

        protected abstract HashAlgorithm CreateHashAlgorithm();

        public abstract Credentials ComputeCredentials(Challenge challange, string method, string uri, string user, string password, string entityBody, string clientNonce = null);


        protected abstract List<DigestElement> CreateChallengeDigestElements();

        public Challenge CreateChallenge(string realm, string nonce, bool isStaleNonce)
        {

            var elements = new List<DigestElement>
            {
                new DigestElement(DigElementType.Nonce, nonce),
                new DigestElement(DigElementType.Realm, realm),
            };


            if (isStaleNonce)
            {
                elements.Add(new DigestElement(DigElementType.Stale, "true"));
            }


            // Subclass elements go after nonce, realm and stale, so they never displace the
            // standard ones.
            var customelements = CreateChallengeDigestElements();
            elements.AddRange(customelements);


            return new Challenge("Digest", elements);
        }


        protected string ComputeHashString(HashAlgorithm algorithm, string key)
        {

            var hash = algorithm.ComputeHash(System.Text.Encoding.Default.GetBytes(key));
            var sb = new StringBuilder();
            for (var i = 0; i < hash.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so a 16-byte hash yields 32
                // characters.
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();

        }





    }
}
