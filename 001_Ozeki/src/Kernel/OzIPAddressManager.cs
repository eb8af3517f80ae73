using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The addresses of a network interface.
    /// </summary>
    public class OzIPAddressManager
    {
        readonly List<OzIpAddressWithAdapter> _addresses = new List<OzIpAddressWithAdapter>();

        public void Add(OzIpAddressWithAdapter address)
        {
            _addresses.Add(address);
        }
    }
}
