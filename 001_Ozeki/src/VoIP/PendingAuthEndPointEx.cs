namespace Ozeki.VoIP
{
    internal static class PendingAuthEndPointEx
    {
        /// <summary>
        /// Client ID built from this request's transport, From address and AuthName. InstanceInfo
        /// must already be set.
        /// </summary>
        public static SIPClientID GetClientID(this RequestAuthenticationInfo info)
        {
            return new SIPClientID(info.InstanceInfo.Transport, info.From, info.AuthName);
        }
    }
}
