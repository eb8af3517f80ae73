using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Static class for registering logsources in IpPbx
    /// </summary>
    public static class PBXLogSources
    {
        /// <summary>
        /// Registers all log sources used in SIPPBX
        /// </summary>
        public static void RegisterLogCodes()
        {
            GeneralLogCodesSource.RegisterLogCodes();
            NetworkLogSource.RegisterLogCodes();
            RTPLogSource.RegisterLogCodes();
            SIPLogSource.RegisterLogCodes();
            SIPExtensionsLogSource.RegisterLogCodes();
            // Fully qualified to pick the network-layer NAT log source.
            Ozeki.Network.NATLogSource.RegisterLogCodes();
            MediaLogSource.RegisterLogCodes();
            PBXLogSource.RegisterLogCodes();
            VoIPLogSource.RegisterLogCodes();
        }
    }
}
