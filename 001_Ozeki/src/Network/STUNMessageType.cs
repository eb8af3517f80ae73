/*
 * Binding request, response and error response type values for STUN.
 */
namespace Ozeki.Network
{
    internal enum STUNMessageType
    {
        BindingRequest = 0x0001,
        BindingResponse = 0x0101,
        BindingErrorResponse = 0x0111
    }
}
