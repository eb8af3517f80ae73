using System.Linq;

namespace Ozeki.Media
{
	/// <summary>
	/// Represents a factory class for creating media channel's answers.
	/// </summary>
	public class MediaChannelInfoFactory : IMediaChannelInfoFactory {

		IMediaChannelFactory _mediaChannelFactory;
		Ozeki.Network.INatManager _natManager;
		IMediaDescriptionFactory _mediaNegotiator;

		/// <summary>
		/// Initializes a new instance of the <c>MediaChannelInfoFactory</c> class.
		/// </summary>
		/// <param name="container">Dependency container.</param>
		public MediaChannelInfoFactory(Ozeki.Common.DependencyContainer container) {
			_mediaChannelFactory = container.Resolve<IMediaChannelFactory>();
			_natManager = container.Resolve<Ozeki.Network.INatManager>();
			_mediaNegotiator = container.Resolve<IMediaDescriptionFactory>();
		}

		/// <summary>
		/// Creates a media channel from specified parameters.
		/// </summary>
		/// <param name="localAddress">The local address of the media channel.</param>
		/// <param name="mediaType">The media type of the channel.</param>
		/// <param name="protocol">The protocol of the RTP protocol.</param>
		/// <param name="natConfig">Nat configuration of the channel.</param>
		/// <param name="localRtpPort">The local RTP port of the channel.</param>
		public MediaChannelInfo CreateMediaChannel(string localAddress, MediaType mediaType, MediaProtocol protocol, Ozeki.Network.INatConfiguration natConfig, int localRtpPort = -1) 
		{
			var mediaChannel = _mediaChannelFactory.CreateChannel(localAddress, mediaType, protocol, localRtpPort);
			// A null channel is treated as the port range being exhausted, and surfaces as VoIP
			// error 10013.
			if (mediaChannel == null)
				throw new Common.VoIPException(10013, "Could not allocate media channel " + mediaType.ToString() +
					". All ports are busy.");
			
			int mediaChannelPort = mediaChannel.LocalPort;
			string mediaChannelAddress = mediaChannel.LocalAddress;
			// If NAT is enabled but no binding is made, the local endpoint is advertised instead.
			if (natConfig.UseNat)
			{
				var endPoint = Ozeki.Network.IPEndPointResolver
					.CreateIPEndPoint(mediaChannel.LocalAddress, mediaChannel.LocalPort);
				var nat = _natManager.CreateBinding(endPoint, natConfig, true);
				if (nat != null)
				{
					mediaChannelPort = nat.Port;
					mediaChannelAddress = nat.Address.ToString();
				}
			}

			return new MediaChannelInfo(mediaChannelAddress, mediaChannelPort, mediaChannel);
		}

		/// <summary>
		/// Creates a media channel and generates the answer for the offered channel description.
		/// </summary>
		/// <param name="localAddress">The local address of the media channel.</param>
		/// <param name="offerChannel">The offered media channel description.</param>
		/// <param name="natConfig">Nat configuration of the channel.</param>
		/// <param name="cm">Communication mode of the answer.</param>
		/// <param name="srtpMode">SRTP mode of the answer.</param>
		public MediaChannelInfo CreateNewChannelAnswer(string localAddress, MediaChannelDescription offerChannel, 
			Ozeki.Network.INatConfiguration natConfig, CommunicationMode cm, Common.SRTPMode srtpMode)
		{
			// The default -1 port is passed on to the channel factory, which chooses the port.
			var mediaChannel = CreateMediaChannel(localAddress, offerChannel.MediaType, offerChannel.MediaProtocol, natConfig);
			// The answer advertises the mapped port, so the remote side sends to the NAT binding
			// rather than the local socket.
			var channelAnswer = _mediaNegotiator.GenerateChannelAnswer(offerChannel, cm,  mediaChannel.Port, srtpMode); 
			return new MediaChannelInfo(mediaChannel.Address, mediaChannel.Port,
				mediaChannel.MediaChannel, channelAnswer);
		}

	}
}
