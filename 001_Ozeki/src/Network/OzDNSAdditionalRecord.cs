/*
 * A resource record built entirely by the base constructor from the pointer.
 */
namespace Ozeki.Network
{
    [System.Serializable]
    class OzDNSAdditionalRecord : OzDNSResourceRecord
    {
        internal OzDNSAdditionalRecord(OzDNSDataPointer pointer) : base(pointer)
        {
        }
    }
}
