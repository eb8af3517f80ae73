/*
 * Collects the log code registration of the general, network, RTP, SIP, SIP extension, NAT, media
 * and VoIP sources into one call, RegisterLogCodes, which runs each source's own registration in
 * turn.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;
    using Ozeki.Media;
    using Ozeki.Network;

    /// <summary>
    /// Registers the log codes of the SDK components.
    /// </summary>
    public static class LogSources
    {
        public static void RegisterLogCodes()
        {
            GeneralLogCodesSource.RegisterLogCodes();
            NetworkLogSource.RegisterLogCodes();
            RTPLogSource.RegisterLogCodes();
            SIPLogSource.RegisterLogCodes();
            SIPExtensionsLogSource.RegisterLogCodes();
            NATLogSource.RegisterLogCodes();
            MediaLogSource.RegisterLogCodes();
            VoIPLogSource.RegisterLogCodes();
        }
    }
}
