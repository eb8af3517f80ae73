/*
 * Exposes a SIP client's managers for transport, registration, OPTIONS, instant messaging,
 * keep-alive and subscriptions, plus Close. SourceIdentifier is the only settable member, so
 * request identification can be swapped.
 */
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public interface ISIPUAC : IUserAgentInstance, ISIPClientCommon , ISIPClientConfigurable
    {
        ITransportManager Transport { get; }
        IRegisterManager Register { get; }
        IOptionsManager Options { get; }
        IInstantMessageManager InstantMessaging { get; }
        IKeepAliveManager KeepAliveManager { get; }
        ISourceIdentifier SourceIdentifier { get; set; }
        ISubscribeManager Subscribe { get; }
        void Close();
    }
}
