/*
 * XOR-encoded address attribute typed XOR_PEER_ADDRESS, with the same layout and masking.
 */
namespace Ozeki.Network
{
    internal class XorPeerAddressAttribute : XorMappedAddressAttribute 
    {
        public XorPeerAddressAttribute()
        {
            Type = AttributeType.XOR_PEER_ADDRESS;
        }
    }
}
