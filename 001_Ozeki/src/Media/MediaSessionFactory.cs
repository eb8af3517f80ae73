/*
 * Builds media sessions from services resolved once from the dependency container. Each new
 * session gets a freshly generated number used both as its session id text and as its starting
 * session version.
 */
using Ozeki.Common;

namespace Ozeki.Media
{
    public class MediaSessionFactory: IMediaSessionFactory
    {
        IMediaChannelInfoFactory mediaChannelInfoFactory;
        IMediaDescriptionFactory mediaNegotiator;
        ISDPFactory sdpFactory;
        ICodecFactoryManager codecManager;

        public MediaSessionFactory(DependencyContainer container)
        {
            this.mediaChannelInfoFactory = container.Resolve<IMediaChannelInfoFactory>();
            this.mediaNegotiator = container.Resolve<IMediaDescriptionFactory>();
            this.codecManager = container.Resolve<ICodecFactoryManager>();
            this.sdpFactory = container.Resolve<ISDPFactory>();
            
        }

        public IMediaSession CreateMediaSession(SRTPMode srtpMode)
        {
            // A new value is generated for every session, and the same number is passed as both id
            // and version.
            var sessionId = sdpFactory.GenerateSessionVersion();
            IMediaSession session = new MediaSession(sessionId.ToString(), sessionId, srtpMode, mediaChannelInfoFactory, mediaNegotiator, codecManager);
            return session;
        }
    }
}
