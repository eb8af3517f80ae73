namespace Ozeki.Network
{
    /// <summary>
    /// Gives the network information of the platform the program runs on.
    /// </summary>
    public static class OzNetworkInfoFactory
    {
        /// <summary>
        /// Reads the kernel's current OzNetworkInfo, so a platform that installed its own sees it
        /// here. Null if none is installed.
        /// </summary>
        public static OzNetworkInfoAdapter CreateNetworkInfo()
        {
            var info = OzNetworkInfo.Instance;
            return info == null ? null : new OzNetworkInfoAdapter(info);
        }
    }
}
