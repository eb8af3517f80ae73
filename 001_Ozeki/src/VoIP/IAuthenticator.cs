/*
 * Checks an extension's credentials against a request's authentication info.
 */
namespace Ozeki.VoIP
{
    interface IAuthenticator
    {
        bool CheckPassword(IUserAgentInstance extension, string authName, string password, RequestAuthenticationInfo requestAuthInfo);
    }
}
