using System;

namespace Ozeki.Network
{
    /// <summary>
    /// A resource record of a DNS response (RFC 1035 4.1.3): its owner name, type, class, time to
    /// live and data. A and NS data are parsed into Record; other types leave Record null.
    /// </summary>
    [Serializable]
    class OzDNSResourceRecord
    {
        public string Domain { get; private set; }

        public DnsType Type { get; private set; }

        public DnsClass Class { get; private set; }

        public int Ttl { get; private set; }

        public OzDNSRecordBase Record { get; private set; }

        internal OzDNSResourceRecord(OzDNSDataPointer pointer)
        {
            Domain = pointer.ReadDomain();
            Type = (DnsType)pointer.ReadShort();
            Class = (DnsClass)pointer.ReadShort();
            Ttl = pointer.ReadInt();
            int length = pointer.ReadShort();
            switch (Type)
            {
                case DnsType.ANAME:
                    Record = new ANameRecord(pointer);
                    break;
                case DnsType.NS:
                    Record = new NSRecord(pointer);
                    break;
                default:
                    for (int i = 0; i < length; i++)
                        pointer.ReadByte();
                    break;
            }
        }
    }
}
