/*
 * Parameter names used in digest authentication headers, covering request fields such as cnonce
 * and nc and response fields such as nextnonce and rspauth.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// Enum of digest elemtents
    /// </summary>
    public enum DigElementType
    {
        Username,
        DigestUri,
        Algorithm,
        Qop,
        CNonce,
        Nc,
        DResponse,
        Realm,
        Nonce,
        Opaque,
        Stale,
        Domain,
        NextNonce,
        RspAuth,
        AuthParam
    }
}
