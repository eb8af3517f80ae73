namespace Ozeki.Media
{
    /// <summary>
    /// Represents a string based ip address.
    /// </summary>
    internal class SDPIpData
    {
        /// <summary>
        /// A public mutable field with no validation of the text.
        /// </summary>
        public string IpData;

        public SDPIpData(string ipdata)
        {
            IpData = ipdata;
        }
    }
}
