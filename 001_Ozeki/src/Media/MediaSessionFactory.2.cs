/*
 * Creates MediaSession objects that share the factories resolved once from the dependency
 * container. A new session version from the SDP factory is used both as the session id text and as
 * the numeric version, so a version of 12345 gives id "12345" and version 12345.
 */
using Ozeki.Common;

namespace Ozeki.Media
{
    public class MediaSessionFactory : IMediaSessionFactory
    {
        private IMediaChannelInfoFactory mediaChannelInfoFactory;
        private IMediaDescriptionFactory mediaNegotiator;
        private ISDPFactory sdpFactory;
        private ICodecFactoryManager codecManager;

        public MediaSessionFactory(DependencyContainer container)
        {
            this.mediaChannelInfoFactory = container.Resolve<IMediaChannelInfoFactory>();
            this.mediaNegotiator = container.Resolve<IMediaDescriptionFactory>();
            this.codecManager = container.Resolve<ICodecFactoryManager>();
            this.sdpFactory = container.Resolve<ISDPFactory>();
        }

        public IMediaSession CreateMediaSession(Common.SRTPMode srtpMode)
        {
            ulong version = this.sdpFactory.GenerateSessionVersion();
            return new MediaSession(version.ToString(), version, srtpMode, this.mediaChannelInfoFactory, this.mediaNegotiator, this.codecManager);
        }
    }
}
