/*
 * Holds the connection address as raw text; it prints, displays and compares exactly that string.
 */
namespace Ozeki.Media
{
    public class SDPConnectionAddress : ISDPPacketDataPrinter
    {
        public string Address { get; private set; }

        public SDPConnectionAddress(string address)
        {
            Address = address;
        }

        public string PrintSDPData()
        {
            return Address;
        }

        public override bool Equals(object obj)
        {
            SDPConnectionAddress address = obj as SDPConnectionAddress;
            if(address == null)
            {
                return false;
            }

            // Ordinal, case-sensitive comparison, so addresses that differ only in letter case are
            // unequal.
            if(Address != address.Address)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return Address;
        }
    }
}
