/*
 * A resource record built entirely by the base constructor from the pointer.
 */
namespace Ozeki.Network
{
    [System.Serializable]
    class OzDNSAnswer : OzDNSResourceRecord
    {
        internal OzDNSAnswer(OzDNSDataPointer pointer) : base(pointer)
        {
        }
    }
}
