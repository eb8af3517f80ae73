/*
 * Pairs a nonce string with a TTL number and has no behavior.
 */
using System.Security.Cryptography;

namespace Ozeki.VoIP
{
    internal class ClientNonceValue
    {
        public string Nonce { get; set; }
        public int TTL { get; set; }
    }

}
