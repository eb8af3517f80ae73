/*
 * Builds a "Digest" authorization answer for a challenge that has no qop: HA1 =
 * H(user:realm:password), HA2 = H(method:uri), response = H(HA1:nonce:HA2). ReadChallenge pulls
 * nonce, realm and opaque out of the challenge, and ComputeCredentials hashes them with the object
 * from CreateHashAlgorithm. The result is packed, together with Algorithm, into credentials.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Ozeki.VoIP
{
    public abstract class DigestWithoutQopScheme : AbstractDigestScheme
    {


        public override Credentials ComputeCredentials(Challenge challange, string method, string uri, string user,
            string password, string entityBody, string clientNonce = null)
        {

            string nonce = null;
            string realm = null;
            string opaque = null;


            // A challenge whose scheme is not "Digest" yields null credentials.
            if (!ReadChallenge(challange, out nonce, out realm, out opaque))
            {
                return null;
            }

            // This second null result happens only when nonce, uri, realm, method and password are
            // all null while opaque is set; any other mix of nulls goes on to hashing.
            if (nonce == null && uri == null && realm == null && method == null && password == null && opaque != null)
            {
                return null;
            }


            string response;

            // One hash object serves all three computations and is disposed when the using block
            // ends.
            using (var algorithm = CreateHashAlgorithm())
            {
                var hashHa1 = ComputeHashString(algorithm, $"{user}:{realm}:{password}");
                var hashHa2 = ComputeHashString(algorithm, $"{method}:{uri}");
                // For user alice, realm r, password p, method INVITE and uri sip:bob@x, HA1 hashes
                // "alice:r:p", HA2 hashes "INVITE:sip:bob@x", and the response hashes
                // "HA1:nonce:HA2".
                response = ComputeHashString(algorithm, $"{hashHa1}:{nonce}:{hashHa2}");

            }



            
            var authParams = new List<DigestElement>();

            authParams.AddRange(new[]
            {
                new DigestElement(DigElementType.Username, user),
                new DigestElement(DigElementType.Realm, realm),
                new DigestElement(DigElementType.Nonce, nonce), 
                new DigestElement(DigElementType.DResponse, response), 
                new DigestElement(DigElementType.DigestUri, uri), 
                new DigestElement(DigElementType.Algorithm, Algorithm), 
            });


            // Opaque is echoed back only when the challenge carried one.
            if (opaque != null)
            {
                authParams.Add(new DigestElement(DigElementType.Opaque, opaque));
            }

          
            return new Credentials("Digest", authParams.ToArray());




        }


        /// <summary>
        /// Reads the nonce, realm and opaque of a "Digest" challenge (null when missing); false
        /// for any other scheme.
        /// </summary>
        internal static bool ReadChallenge(Challenge challange, out string nonce, out string realm, out string opaque)
        {
            nonce = null;
            realm = null;
            opaque = null;

            // The comparison is ordinal and case-sensitive, so "digest" is rejected.
            if (!challange.AuthScheme.Equals("Digest"))
            {
                return false;
            }

            // Elements other than nonce, realm and opaque are ignored; if one repeats, the last
            // value wins.
            foreach (var digestElement in challange.AuthParam)
            {
                switch (digestElement.Type)
                {
                    case DigElementType.Nonce:
                        nonce = digestElement.Value;
                        break;
                    case DigElementType.Realm:
                        realm = digestElement.Value;
                        break;
                    case DigElementType.Opaque:
                        opaque = digestElement.Value;
                        break;
                }

            }
            return true;
        }

        protected override List<DigestElement> CreateChallengeDigestElements()
        {
            // The challenge this scheme issues names only the algorithm.
            return new List<DigestElement>
            {
                new DigestElement(DigElementType.Algorithm, Algorithm)
            };
        }
    }
}
