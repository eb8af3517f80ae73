/*
 * Server-side request authentication, bound to a user agent layer.
 */
namespace Ozeki.VoIP
{
    public interface IAuthManagerUAS
    {
        bool HandleRequest(Request req);
        void SetUserAgent(IUserAgentLayer uaLayer);

    }
}
