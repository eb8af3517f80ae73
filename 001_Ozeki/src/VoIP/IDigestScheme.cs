/*
 * Computes digest credentials in answer to a challenge, and builds challenges that may be flagged
 * as having a stale nonce.
 */
namespace Ozeki.VoIP
{
    public interface IDigestScheme
    {
        Credentials ComputeCredentials(Challenge challange, string method, string uri, string user, string password, string entityBody, string clientNonce = null);
        Challenge CreateChallenge(string realm, string nonce, bool isStaleNonce);
    }
}
