using Ozeki.Network;

namespace Ozeki.Media {
	/// <summary>
	/// Address and Port are what get advertised, so with NAT they can differ from the channel's own
	/// local endpoint.
	/// </summary>
	public class MediaChannelInfo {
		/// <summary>
		/// Get local address or bound address with bindable way
		/// </summary>
		public string Address { get; private set; }

		/// <summary>
		/// Get bound port
		/// </summary>
		public int Port { get; private set; }

		/// <summary>
		/// The media channel instance.
		/// </summary>
		public IMediaChannel MediaChannel { get; private set; }

		/// <summary>
		/// The media channel's SDP description.
		/// </summary>
		public MediaChannelDescription MediaChannelDescription { get; set; }

		/// <summary>
		/// Initializes a new instance of the <c>MediaChannelInfo</c> class.
		/// </summary>
		/// <param name="address">The media channel's address.</param>
		/// <param name="port">The media channel's port.</param>
		/// <param name="mediaChannel">The media channel instance.</param>
		public MediaChannelInfo(string address, int port, IMediaChannel mediaChannel) {
			Address = address;
			Port = port;
			MediaChannel = mediaChannel;
		}

		/// <summary>
		/// Initializes a new instance of the <c>MediaChannelInfo</c> class.
		/// </summary>
		/// <param name="address">The media channel's address.</param>
		/// <param name="port">The media channel's port.</param>
		/// <param name="mediaChannel">The media channel instance.</param>
		/// <param name="mcd">The modified media channel description.</param>
		public MediaChannelInfo(string address, int port, IMediaChannel mediaChannel, MediaChannelDescription mcd) {
			Address = address;
			Port = port;
			MediaChannel = mediaChannel;
			// Only this constructor sets the description. A channel created without an answer
			// leaves it null.
			MediaChannelDescription = mcd;
		}
	}
}
