/*
 * Carries the fields of a nonce-based challenge-response authentication: name, URI, method, realm,
 * nonces, response and body. It has no behaviour, so callers fill and read every property
 * directly.
 */
using System;

namespace Ozeki.VoIP
{
    public class BaseAuthenticationInfo
    {
        public string AuthName { get; set; }
        public string Uri { get; set; }
        public string Method { get; set; }
        public string Response { get; set; }
        public string Realm { get; set; }
        public string Nonce { get; set; }
        public string CNonce { get; set; }
        public string EntityBody { get; set; }
    }
}
