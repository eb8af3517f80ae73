/*
 * Classic STUN message types; adding 0x0100 to a request gives its response, and adding 0x0110
 * gives its error response.
 */
namespace Ozeki.Network
{
    internal enum ClassicSTUNMessageType
    {
        BindingRequest = 0x0001,
        BindingResponse = 0x0101,
        BindingErrorResponse = 0x0111,
        SharedSecretRequest = 0x0002,
        SharedSecretResponse = 0x0102,
        SharedSecretErrorResponse = 0x0112
    }
}
