/*
 * A resource record built entirely by the base constructor from the pointer.
 */
namespace Ozeki.Network
{
    [System.Serializable]
    class OzDNSNameServer : OzDNSResourceRecord
    {
        internal OzDNSNameServer(OzDNSDataPointer pointer) : base(pointer)
        {
        }
    }
}
