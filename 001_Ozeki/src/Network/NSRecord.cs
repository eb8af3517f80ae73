/*
 * Holds a name server record: the constructor reads one domain name from the DNS data pointer, and
 * ToString returns it unchanged.
 */
namespace Ozeki.Network
{
    internal class NSRecord : OzDNSRecordBase
    {
        private readonly string _domainName;

        public string DomainName
        {
            get { return _domainName; }
        }

        internal NSRecord(OzDNSDataPointer pointer)
        {
            _domainName = pointer.ReadDomain();
        }

        public override string ToString()
        {
            return _domainName;
        }
    }
}
