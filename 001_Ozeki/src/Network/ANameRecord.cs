/*
 * Decodes an IPv4 address record from a DNS data pointer by reading four bytes in order and
 * building an IPAddress from them. ToString returns that address as text.
 */
using System.Net;

namespace Ozeki.Network
{
    internal class ANameRecord : OzDNSRecordBase
    {
        internal IPAddress _ipAddress;

        public IPAddress IPAddress
        {
            get { return _ipAddress; }
        }

        internal ANameRecord(OzDNSDataPointer pointer)
        {
            // The first byte read becomes the first dotted octet. For example, bytes 192, 168, 0,
            // 1 give 192.168.0.1.
            byte ip1 = pointer.ReadByte();
            byte ip2 = pointer.ReadByte();
            byte ip3 = pointer.ReadByte();
            byte ip4 = pointer.ReadByte();

            _ipAddress = IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}", ip1, ip2, ip3, ip4));
        }

        public override string ToString()
        {
            return _ipAddress.ToString();
        }
    }
}
