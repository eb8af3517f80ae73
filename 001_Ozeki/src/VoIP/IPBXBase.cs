/*
 * Lists the callbacks a PBX receives: sent and received SIP messages with user name and remote
 * endpoint, authentication decisions, registration, unregistration and registration timeouts,
 * incoming call requests and instant messages. IPBXCallFactory creates server calls from a dialed
 * number or from dial parameters.
 */
namespace Ozeki.VoIP
{
    public interface IPBXBase
    {
        void OnSIPMessageReceived(SIPMessageInfo sipMessage, string userName, Ozeki.Network.Endpoint remoteEndpoint);
        
        void OnSIPMessageSent(SIPMessageInfo sipMessage, string userName, Ozeki.Network.Endpoint remoteEndpoint);

        /// <summary>
        /// OnAuthenticationRequired is overloaded, with one form for server-side SIP extensions and
        /// one for client extensions.
        /// </summary>
        bool OnAuthenticationRequired(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo);
        bool OnAuthenticationRequired(ISIPClientExtension extension, RequestAuthenticationInfo requestAuthInfo);
        AuthenticationResult OnAuthenticationRequest(ISIPExtension extension, RequestAuthenticationInfo requestAuthInfo);

        /// <summary>
        /// Returns a RegisterResult built from the extension, the sender address and the requested
        /// expiry.
        /// </summary>
        RegisterResult OnRegisterReceived(ISIPExtension extension, SIPAddress from, int expires);
        void OnUnregisterReceived(ISIPExtension extension);
        void OnRegisterTimedOut(ISIPExtension extension);


        void OnCallRequestReceived(ISessionCall call);

       
        SIPInstantMessageResult OnMessageReceived(Message message);
    }

   
    public interface IPBXCallFactory
    {
        IPBXCall CreateServerCall(IExtensionBase extension, string dialedNumber);
        IPBXCall CreateServerCall(IExtensionBase extension, DialParameters dialParams);
    }
}
