/*
 * XOR-encoded address attribute typed XOR_RELAYED_ADDRESS, with the same layout and masking as its
 * base.
 */
namespace Ozeki.Network
{
    internal class XorRelayedAddressAttribute : XorMappedAddressAttribute 
    {
        public XorRelayedAddressAttribute()
        {
            Type = AttributeType.XOR_RELAYED_ADDRESS;
        }
    }
}
