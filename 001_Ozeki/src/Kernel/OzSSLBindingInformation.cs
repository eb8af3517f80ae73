using System.Net;

namespace Ozeki
{
    /// <summary>
    /// A certificate bound to a port.
    /// </summary>
    public class OzSSLBindingInformation
    {
        public IPEndPoint IpPort { get; set; }
        public string ThumbPrint { get; set; }
    }
}
