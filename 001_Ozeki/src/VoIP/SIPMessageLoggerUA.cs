/*
 * Reports each SIP message handled by the PBX to IPBXBase as a SIPMessageInfo, together with a
 * user name and the remote endpoint from the message's transport info. For REGISTER messages, the
 * user name comes from the To header. Other requests and responses are matched to a SIP extension
 * through SIPExtensionIdentifier. When no extension matches, the user name is null.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    internal class SIPMessageLoggerUA :ISIPMessageLogger
    {
        private IPBXBase pbxBase;
        private SIPExtensionIdentifier _extensionIdentifier;

        public SIPMessageLoggerUA(Ozeki.Common.DependencyContainer container)
        {
            pbxBase = container.Resolve<IPBXBase>();
            _extensionIdentifier = container.Resolve<SIPExtensionIdentifier>();
        }

        public void HandleReceivedMessage(SIPMessage msg)
        {
            SIPMessageInfo msgInfo = msg.ToSIPMessageInfo();
            string userName = GetUserName(msg);
            pbxBase.OnSIPMessageReceived(msgInfo, userName, msg.TransportInfo.RemoteToEndpoint());
        }

        public void HandleSentMessage(SIPMessage msg)
        {
            SIPMessageInfo msgInfo = msg.ToSIPMessageInfo();
            string userName = GetUserName(msg);
            pbxBase.OnSIPMessageSent(msgInfo, userName, msg.TransportInfo.RemoteToEndpoint());
        }

        private string GetUserName(SIPMessage msg)
        {
            // REGISTER is decided from the CSeq method, so a response to a REGISTER also takes the
            // To username without any extension lookup.
            if (msg.CSeq.Method.Type == MethodType.Register)
            {
                return msg.To.Username;
            }

            Request request = msg as Request;
            if(request != null)
            {
                // The flag passed is false for requests here and true for responses below. The
                // result is null when no extension matches, which makes the method return null.
                ISIPExtension ext = _extensionIdentifier.GetExtension(request,false);
                if (ext != null)
                {
                    return ext.InstanceInfo.Identity.UserName;
                }
            }
            else
            {
                // Any message that is not a Request is handled as a Response; a message that is
                // neither reaches GetExtension as null.
                Response response = msg as Response;
                ISIPExtension ext = _extensionIdentifier.GetExtension(response,true);
                if (ext != null)
                {
                    return ext.InstanceInfo.Identity.UserName;
                }
            }
            return null;
        }
    }
}
