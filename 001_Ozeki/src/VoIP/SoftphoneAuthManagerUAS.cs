namespace Ozeki.VoIP
{
    /// <summary>
    /// Server-side authentication of the softphone: it does not challenge incoming requests, so
    /// every request goes on to the user agent extensions.
    /// </summary>
    internal class SoftphoneAuthManagerUAS : IAuthManagerUAS
    {
        public bool HandleRequest(Request req)
        {
            return true;
        }

        public void SetUserAgent(IUserAgentLayer uaLayer)
        {
        }
    }
}
