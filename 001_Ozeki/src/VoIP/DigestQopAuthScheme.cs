using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Digest scheme with qop=auth (RFC 2617 3.2.2): the response covers the method and URI, plus
    /// the nonce count and client nonce.
    /// </summary>
    public abstract class DigestQopAuthScheme : AbstractDigestScheme
    {
        /// <summary>
        /// The qop value this scheme offers and answers.
        /// </summary>
        protected virtual string Qop { get { return "auth"; } }

        /// <summary>
        /// A2 of RFC 2617: method and URI.
        /// </summary>
        protected virtual string CreateHa2Input(HashAlgorithm algorithm, string method, string uri, string entityBody)
        {
            return $"{method}:{uri}";
        }

        public override Credentials ComputeCredentials(Challenge challange, string method, string uri, string user,
            string password, string entityBody, string clientNonce = null)
        {
            string nonce = null;
            string realm = null;
            string opaque = null;

            if (!DigestWithoutQopScheme.ReadChallenge(challange, out nonce, out realm, out opaque))
            {
                return null;
            }

            // Without a given client nonce a fresh one is made; each credential is the first use
            // of its client nonce, so the nonce count is 1.
            if (clientNonce == null)
            {
                clientNonce = Guid.NewGuid().ToString("N");
            }
            const string nonceCount = "00000001";

            string response;
            using (var algorithm = CreateHashAlgorithm())
            {
                var hashHa1 = ComputeHashString(algorithm, $"{user}:{realm}:{password}");
                var hashHa2 = ComputeHashString(algorithm, CreateHa2Input(algorithm, method, uri, entityBody));
                response = ComputeHashString(algorithm, $"{hashHa1}:{nonce}:{nonceCount}:{clientNonce}:{Qop}:{hashHa2}");
            }

            var authParams = new List<DigestElement>
            {
                new DigestElement(DigElementType.Username, user),
                new DigestElement(DigElementType.Realm, realm),
                new DigestElement(DigElementType.Nonce, nonce),
                new DigestElement(DigElementType.DigestUri, uri),
                new DigestElement(DigElementType.DResponse, response),
                new DigestElement(DigElementType.Algorithm, Algorithm),
                new DigestElement(DigElementType.Qop, Qop),
                new DigestElement(DigElementType.Nc, nonceCount),
                new DigestElement(DigElementType.CNonce, clientNonce),
            };

            if (opaque != null)
            {
                authParams.Add(new DigestElement(DigElementType.Opaque, opaque));
            }

            return new Credentials("Digest", authParams.ToArray());
        }

        protected override List<DigestElement> CreateChallengeDigestElements()
        {
            return new List<DigestElement>
            {
                new DigestElement(DigElementType.Algorithm, Algorithm),
                new DigestElement(DigElementType.Qop, Qop)
            };
        }
    }
}
