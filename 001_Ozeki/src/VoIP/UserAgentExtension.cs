/*
 * Three plug-in contracts a user-agent layer registers: a general one for any SIPMessage, a
 * client-side one for responses and a server-side one for requests. Each pairs a bool check with a
 * handle method and keeps a settable UserAgent back-reference.
 */
namespace Ozeki.VoIP
{
    public interface IUserAgentExtension
    {
        IUserAgentLayer UserAgent { get; set; }
        void HandleMessage(SIPMessage msg);
        bool IsAppropriateMessage(SIPMessage msg);
    }

    public interface IUACExtension
    {
        IUserAgentLayer UserAgent { get; set; }
        bool CanHandleResponse(Response resp);
        void HandleResponse(Response resp);
    }

    public interface IUASExtension
    {
        IUserAgentLayer UserAgent { get; set; }
        bool CanHandleRequest(Request req);
        void HandleRequest(Request req);
    }

   
}
