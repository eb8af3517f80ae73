/*
 * Models one "c=" line made of network type, address type and address, printed as "c=IN IP4 "
 * followed by the address and CRLF. Equality compares all three parts and delegates the address to
 * SDPConnectionAddress.Equals. ToString shows only the address.
 */
namespace Ozeki.Media
{
    using System;
    using System.Text;
    using Ozeki.Common;

    /// <summary>
    /// Connection Data.
    /// c=<nettype> <addrtype> <connection-address>
    /// </summary>
    public class SDPConnection : SDPField
    {
        public NetType NetType { get; private set; }

        /// <summary>
        /// Gets the addresses type used for the connection
        /// </summary>
        public AddressType AddressType { get; private set; }

        /// <summary>
        /// Gets the connection address.
        /// </summary>
        public SDPConnectionAddress ConnectionAddress { get; private set; }

        public SDPConnection()
        {
        }

        public SDPConnection(NetType netType, AddressType addrType, SDPConnectionAddress connectionAddress)
        {
            NetType = netType;
            AddressType = addrType;
            ConnectionAddress = connectionAddress;
        }

        public override string PrintSDPData()
        {
            StringBuilder sb = new StringBuilder();
            // IN is written as a literal; NetType is not read when printing.
            sb.Append("c=IN ");
            // Address types other than IP4 and IP6 add nothing, leaving "c=IN " followed directly
            // by the address.
            switch (AddressType)
            {
                case AddressType.IP4:
                    sb.Append("IP4 ");
                    break;
                case AddressType.IP6:
                    sb.Append("IP6 ");
                    break;
            }

            // ConnectionAddress must be set. The parameterless constructor leaves it null, so
            // printing such an instance throws.
            sb.Append(ConnectionAddress.PrintSDPData());
            sb.Append("\r\n");

            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            SDPConnection conn = obj as SDPConnection;

            if(conn == null)
            {
                return false;
            }

            if(NetType != conn.NetType)
            {
                return false;
            }

            if(AddressType != conn.AddressType)
            {
                return false;
            }

            // Compared through SDPConnectionAddress.Equals, which matches the address text
            // exactly.
            if(!ConnectionAddress.Equals(conn.ConnectionAddress))
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return ConnectionAddress.ToString();
        }
    }
}
