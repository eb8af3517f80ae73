/*
 * Pairs a nonce string with an integer TTL value.
 */
namespace Ozeki.VoIP
{
    internal class ClientNonceValue
    {
        public string Nonce { get; set; }
        public int TTL { get; set; }
    }
}
