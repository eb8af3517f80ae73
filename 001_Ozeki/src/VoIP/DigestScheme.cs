using System.Security.Cryptography;

namespace Ozeki.VoIP
{
    /// A factory class that converts AuthenticationScheme enumeration values into instances of IDigestScheme.
    class DigestScheme : IDigestScheme
    {
        /// <summary>
        /// Every call is forwarded to this inner scheme, so the factory itself holds no hashing
        /// logic.
        /// </summary>
        IDigestScheme _scheme;

        /// <summary>
        /// Instantiates a new DigestScheme object.
        /// Throws NotImplementedException when the given authentication scheme is not implemented.
        /// </summary>
        /// <param name="authScheme">The scheme of authentication that the digest should use.</param>
        public DigestScheme(AuthenticationScheme authScheme)
        {
            // Only the no-qop variants are chosen here; the QopAuth and QopAuthInt classes are
            // never picked by this constructor.
            switch (authScheme)
            {
                case AuthenticationScheme.DigestMD5:
                    this._scheme = new DigestMD5WithoutQopScheme();
                    break;
                case AuthenticationScheme.DigestSHA256:
                    this._scheme = new DigestSHA256WithoutQopScheme();
                    break;
                default:
                    // Any other enumeration value fails at construction time, so an unsupported
                    // scheme never reaches credential computation.
                    throw new System.NotImplementedException("Authentication scheme not supported: " + authScheme);
            }
        }

        /// Use the given parameters to compute Credentials that can be applied to SIPRequests meant to authenticate someone with the given Challenge.
        public Credentials ComputeCredentials(Challenge challange, string method, string uri, string user, string password, string entityBody, string clientNonce = null)
        {
            // The client nonce is passed through unchanged; it defaults to null when the caller
            // gives none.
            return _scheme.ComputeCredentials(challange, method, uri, user, password, entityBody, clientNonce);
        }

        /// Use the given parameters to create a Challange that can be used to challange authentication.
        public Challenge CreateChallenge(string realm, string nonce, bool isStaleNonce)
        {
            return _scheme.CreateChallenge(realm, nonce, isStaleNonce);
        }
    }
    
    /// An IDigestScheme implementation that is based on the MD5 hashing algorithm and implements the QopAuthInt quality of protection.
    public class DigestMD5QopAuthIntScheme : DigestQopAuthIntScheme
    {
        /// <summary>
        /// The algorithm token and the hash factory must name the same algorithm, or the computed
        /// digest will not match what the token announces.
        /// </summary>
        protected override string Algorithm { get { return "MD5"; } }
        protected override HashAlgorithm CreateHashAlgorithm() { return MD5.Create(); }
    }
    
    /// An IDigestScheme implementation that is based on the SHA256 authentication hashing algorithm and implements the QopAuthInt quality of protection.
    public class DigestSHA256QopAuthIntScheme : DigestQopAuthIntScheme
    {
        /// <summary>
        /// "SHA-256" carries a hyphen here, unlike the enumeration member name.
        /// </summary>
        protected override string Algorithm { get { return "SHA-256"; } }
        protected override HashAlgorithm CreateHashAlgorithm() { return SHA256.Create(); }
    }
    
    /// An IDigestScheme implementation that is based on the MD5 hashing algorithm and implements the QopAuth quality of protection.
    public class DigestMD5QopAuthScheme : DigestQopAuthScheme
    {
        protected override string Algorithm { get { return "MD5"; } }
        protected override HashAlgorithm CreateHashAlgorithm() { return MD5.Create(); }
    }
    
    /// An IDigestScheme implementation that is based on the SHA256 authentication hashing algorithm and implements the QopAuth quality of protection.
    public class DigestSHA256QopAuthScheme : DigestQopAuthScheme
    {
        protected override string Algorithm { get { return "SHA-256"; } }
        protected override HashAlgorithm CreateHashAlgorithm() { return SHA256.Create(); }
    }
    
    /// An IDigestScheme implementation that is based on the MD5 hashing algorithm and doesn't implement any quality of protection.
    public class DigestMD5WithoutQopScheme : DigestWithoutQopScheme
    {
        protected override string Algorithm { get { return "MD5"; } }
        protected override HashAlgorithm CreateHashAlgorithm() { return MD5.Create(); }
    }
    
    /// An IDigestScheme implementation that is based on the SHA256 authentication hashing algorithm and doesn't implement any quality of protection.
    public class DigestSHA256WithoutQopScheme : DigestWithoutQopScheme
    {
        protected override string Algorithm { get { return "SHA-256"; } }
        protected override HashAlgorithm CreateHashAlgorithm() { return SHA256.Create(); }
    }
}
