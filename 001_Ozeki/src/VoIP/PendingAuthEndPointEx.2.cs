/*
 * Builds the SIPClientID for an authentication request from its transport, From address and auth
 * name.
 */
namespace Ozeki.VoIP
{
    internal static class PendingAuthEndPointEx
    {
        public static SIPClientID GetClientID (this RequestAuthenticationInfo info)
        {
            return new SIPClientID (info.InstanceInfo.Transport, info.From, info.AuthName);
        }
    }
}
