/*
 * Creates media channels bound to an exclusive UDP transport factory for a local address, with one
 * lock serialising every creation. Only the RTP profiles, plain or secure, produce a channel, and
 * only for audio or video. Other protocols or media types, and a transport layer that cannot be
 * set up, yield null, while an unknown local address throws.
 */
using System;
using Ozeki.Network;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class MediaChannelFactory : IMediaChannelFactory
    {
        private readonly ITransportFactoryContainer transportFactoryContainer;
        /// <summary>
        /// Guards the whole of CreateChannel, including the factory lookup.
        /// </summary>
        private object lockObj;

        public MediaChannelFactory(ITransportFactoryContainer transportFactoryContainer)
        {
            this.transportFactoryContainer = transportFactoryContainer;
            lockObj = new Object();
        }

        public IMediaChannel CreateChannel(string localAddress, MediaType mediaType, MediaProtocol mediaProtocol, int localRtpPort)
        {
            lock (lockObj)
            {
                var factory = transportFactoryContainer.TryGetFactory(localAddress, TransportType.Udp, TransportShareMode.Exclusive);

                if (factory == null)
                {
                    // An address with no UDP factory is an error rather than a null result,
                    // carrying code 10018.
                    throw new MediaException(10018, "Could\u00A0not\u00A0allocate\u00A0media\u00A0channel.\u00A0Invalid local address: " + localAddress);
                }

                IMediaChannel mediaChannel = null;
                switch (mediaProtocol)
                {
                    case MediaProtocol.RTP_AVP:
                    case MediaProtocol.RTP_SAVP:
                        // Both RTP profiles take the same creation path here.
                        mediaChannel = CreateRTPChannel(factory, mediaType, mediaProtocol, localRtpPort);
                        break;
                    case MediaProtocol.Other:
                        break;
                    default:
                        break;
                }
                return mediaChannel;
            }
        }

        public static IMediaChannel CreateRTPChannel(ITransportFactory transportFactory, MediaType mediaType, MediaProtocol mediaProtocol, int localRtpPort)
        {
            MediaChannel mediaChannel;

            switch (mediaType)
            {
                case MediaType.Audio:
                    mediaChannel = new AudioChannel();
                    break;
                case MediaType.Video:
                    mediaChannel = new VideoChannel();
                    break;
                default:
                    // Media types other than audio and video get no channel.
                    return null;
            }

            // The channel is returned only if its transport layer could be created on the
            // requested port; otherwise it is discarded and null returned.
            return mediaChannel.CreateTransportLayer(transportFactory, localRtpPort) ? mediaChannel : null;
        }
    }
}
