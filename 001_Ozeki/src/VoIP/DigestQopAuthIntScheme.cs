using System.Security.Cryptography;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Digest scheme with qop=auth-int (RFC 2617 3.2.2.3): like qop=auth, but A2 also covers the
    /// hash of the message body.
    /// </summary>
    public abstract class DigestQopAuthIntScheme : DigestQopAuthScheme
    {
        protected override string Qop { get { return "auth-int"; } }

        /// <summary>
        /// A2 of RFC 2617 for auth-int: method, URI and the hash of the body (empty if none).
        /// </summary>
        protected override string CreateHa2Input(HashAlgorithm algorithm, string method, string uri, string entityBody)
        {
            return $"{method}:{uri}:{ComputeHashString(algorithm, entityBody ?? string.Empty)}";
        }
    }
}
