using System;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media
{
	///<summary>
	///This class is responsible to create <see cref="MediaDescription"/>-s used by one switch from <see cref="SDPMessage"/>-s.
	///</summary>
	public class SDPFactory : ISDPFactory
	{
		#region Fields 
		private ISDPCodecDescriptionFactory _codecDescriptionFactory;
		private ISRTPCryptoSuiteFactory _cryptoSuiteFactory;
        private static Random _random = new Random();
		#endregion

		#region Constructors & Destructors
		/// <summary>
		/// Creates a new instance of this class using a factory container.
		/// </summary>
		/// <param name="container">Factory container used to create objects.</param>
		public SDPFactory(DependencyContainer container)
		{
			_codecDescriptionFactory = container.Resolve<ISDPCodecDescriptionFactory>();
			_cryptoSuiteFactory = container.Resolve<Ozeki.Common.ISRTPCryptoSuiteFactory>();
		}

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="codecManager">ISDPCodecDescriptionFactory, which makes the <see cref="CodecDescription"/>-s.</param>
		/// <param name="cryptoSuiteFactory">ISRTPCryptoSuiteFactory which can create <see cref="SRTPCryptoSuite"/> objects.</param>
		public SDPFactory(ISDPCodecDescriptionFactory codecManager, ISRTPCryptoSuiteFactory cryptoSuiteFactory)
		{
			_codecDescriptionFactory = codecManager;
			_cryptoSuiteFactory = cryptoSuiteFactory;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Creates a SDPMessage from a given MediaDescription. This method is related to SDP producing. 
		/// </summary>
		/// <param name="desc">MediaDescription object to produce SDPMessage from.</param>
		/// <returns>SDPMessage made from MediaDescription</returns>
		public virtual SDPMessage CreateSDPMessage(MediaDescription desc)
		{
			SDPMessage sdp = new SDPMessage();
			sdp.SessionName = new SDPSessionName(desc.SessionName);
			sdp.Origin = OriginEx.AsSDPOrigin(desc.Origin);
			// The session timing is always written as start 0 and stop 0, meaning the session is
			// unbounded.
			SetTime(sdp, 0,0);
			if(desc.Connection != null) {
				SDPConnectionAddress conAddr = new SDPConnectionAddress(desc.Connection);
				sdp.Connection = new SDPConnection(NetType.Internet, AddressType.IP4, conAddr);
			}

			// Channels are emitted in the order of desc.MediaChannels, so the m= lines keep that
			// order.
			sdp.MediaDescriptions = new System.Collections.Generic.List<SDPMediaDescription>();
			foreach(MediaChannelDescription mcd in desc.MediaChannels) {
				SDPMediaDescription sdpMd = AsSDPMediaDescription(mcd);
				sdp.MediaDescriptions.Add(sdpMd);
			}

            sdp.Attributes = new System.Collections.Generic.List<SDPAttribute>();
            foreach (SessionAttribute item in desc.Attributes)
            {
                SDPAttribute sdpAttr = SDPAttributeFactory.CreateSDPAttribute(item.Name, item.Value);
                sdp.Attributes.Add(sdpAttr);
            }

			return sdp;
		}

        /// <summary>
        /// Sets the time information of an SDP object
        /// </summary>
        /// <param name="sdp">SDP object to set time information.</param>
        /// <param name="start">The start time.</param>
        /// <param name="stop">The end time.</param>
		protected void SetTime(SDPMessage sdp, ulong start, ulong stop)
		{
			if(sdp.Times == null) {
				sdp.Times = new SDPTimeData();
			}
			SDPTime time = new SDPTime(start,stop);

		    sdp.Times.TimeFields = new[] {time};				
		}

		/// <summary>
		/// The local internal producing method of SDPMedia (m= field).
		/// </summary>
		/// <param name="mcd">Media channel description which is to translate to SDPMedia.</param>
		/// <returns>The media channel description in SDPMedia format.</returns>
		protected virtual SDPMediaDescription AsSDPMediaDescription(MediaChannelDescription mcd)
		{
			SDPMediaDescription sdpMd = new SDPMediaDescription();
			// The cast assumes a non-negative port; a negative value would wrap to a large
			// unsigned number.
			var port = (uint)mcd.Port;
			// no codec is supplied
			if(mcd.SupportedCodecs == null || mcd.SupportedCodecs.Count == 0) {
				port = (uint) 0;
			}
			sdpMd.Media = new SDPMedia(mcd.MediaTypeString, mcd.MediaProtocolString, port, 0);

			if(mcd.Connections != null) {
				System.Collections.Generic.List<SDPConnection> connections = new System.Collections.Generic.List<SDPConnection>(mcd.Connections.Count);
				foreach(var conn in mcd.Connections) {
					var connAddr = new SDPConnectionAddress(conn);
					var connection = new SDPConnection(NetType.Internet, AddressType.IP4, connAddr);
					connections.Add(connection);
				}
				sdpMd.Connections = connections;
			}

			var attributes = new System.Collections.Generic.List<SDPAttribute>();
			if(mcd.SupportedCodecs != null) {
				
				foreach(var codec in mcd.SupportedCodecs) {
					string ch = null;
					if(codec.Channels > 1) {
						// The channel count goes into the rtpmap only when it is above 1, so mono
						// codecs end up with no encoding parameter.
						ch = codec.Channels.ToString() ?? "";
					}
					RtpmapAttribute rtpmap = new RtpmapAttribute((uint)codec.CodecPayloadType, codec.Name, codec.SampleRate, ch);
					attributes.Add(rtpmap);
					// Every codec adds its payload type to the m= format list in codec order, so
					// that list follows SupportedCodecs.
					sdpMd.Media.Fmt.Add(codec.CodecPayloadType.ToString());
					// An fmtp line is written only for a payload type that has an entry in
					// MediaFormats.
					if(mcd.MediaFormats.ContainsKey(codec.CodecPayloadType)) {
						FmtpAttribute formatSpecificParams = new FmtpAttribute(codec.CodecPayloadType.ToString(), mcd.MediaFormats[codec.CodecPayloadType]);
						attributes.Add(formatSpecificParams);
					}
				}
			}
			if(mcd.AvailableCryptos != null) {
				foreach(var crypto in mcd.AvailableCryptos) {
					CryptoAttribute sdpCrypto = new CryptoAttribute(crypto.Tag, crypto.CryptoSuiteString, crypto.KeyParamsString, crypto.SessionParams);
					attributes.Add(sdpCrypto);
				}
			}

			// A disabled stream (port 0) gets no direction attribute at all.
			if(port != 0) {
				SDPAttribute dirAttr = SDPAttributeFactory.CreateCommunicationMode(mcd.CommunicationMode);
				attributes.Add(dirAttr);
			}	
			
			// Direction names from the channel attributes are skipped because the direction has
			// already been written from CommunicationMode above, so it never appears twice.
			foreach(SessionAttribute sa in mcd.Attributes) {
				SDPAttribute sdpAttr = SDPAttributeFactory.CreateSDPAttribute(sa.Name, sa.Value);
				// Contains relies on SDPAttribute equality; duplicates of attributes generated
				// above are dropped.
				if(!attributes.Contains(sdpAttr)) {
					//fix the bug where sendrecv is added twice
					string name = sa.Name.ToLower();
					switch(name) {
						case "sendonly":
						case "recvonly":
						case "inactive":
						case "sendrecv":
							continue;
					}
					attributes.Add(sdpAttr);
				}
				
			}

			sdpMd.Attributes = attributes;
			return sdpMd;
		}

        /// <summary>
        /// This method resolves and returns the first conversation's communication mode.
        /// </summary>
        /// <param name="md">The MediaDescription to query the communication mode</param>
        public CommunicationMode GetCommunicationMode(MediaDescription md)
        {
            // A null description or one with no channels yields Unknown rather than an exception.
            if (md == null)
            {
                return CommunicationMode.Unknown;
            }

            MediaChannelDescription mcd = md.MediaChannels.FirstOrDefault();
            if (mcd == null)
            {
                return CommunicationMode.Unknown;
            }

            return mcd.CommunicationMode;
        }

		/// <summary>
		/// Basic implementation of a method to process further an SDPMessage. Actually does nothing, to support in later extension.
		/// </summary>
		/// <param name="message">SDPMessage to process further.</param>
		public virtual void ProcessSDPMessage(SDPMessage message)
		{
		}

		/// <summary>
		/// Basic implementation of a method to create a MediaDescription from an SDPMessage. This mothod is related to SDP parsing.
		/// </summary>
		/// <param name="message">SDPMessage to translate to MediaDescription.</param>
		/// <returns>SDPMessage translated to MediaDescription.</returns>
		public MediaDescription CreateMediaDescription(SDPMessage message)
		{
			var media = new System.Collections.Generic.List<MediaChannelDescription>();
			foreach(var sdpMd in message.MediaDescriptions) {
				MediaChannelDescription mediaChannelDesc = AsMediaChannelDescription(sdpMd);				
				media.Add(mediaChannelDesc);								
			}

			var attrs = new System.Collections.Generic.List<SessionAttribute>();
			foreach(var attr in message.Attributes) {
				SessionAttribute sess_attr = new SessionAttribute(attr.Name, attr.Value);
				attrs.Add(sess_attr);
			}

			string connection = null;
			if(message.Connection != null) {
				// Only the session-level c= address is taken here; per-media addresses are read in
				// AsMediaChannelDescription.
				connection = message.Connection.ConnectionAddress.Address;
			}

            Origin o = OriginEx.AsOrigin(message.Origin);
			// An origin that cannot be converted rejects the whole message, and the caller gets
			// null.
			if(o == null) {
				return null;
			}
			// A missing s= line becomes an empty session name rather than null.
			var sessionName = string.Empty;
			if(message.SessionName != null) {
				sessionName = message.SessionName.Name;
			}
			MediaDescription mediaDescription = new MediaDescription(sessionName, o, connection, media, attrs );
			return mediaDescription;
		}
		
		private MediaChannelDescription AsMediaChannelDescription(SDPMediaDescription sdpMd)
		{
			MediaType type = SDPMediaTypeEx.ToMediaType(sdpMd.Media.MediaType);
			CommunicationMode mode = GetCommunicationMode(sdpMd);
			var codecs = GetCodecs(sdpMd, type);
			var cryptos = GetCryptos(sdpMd);
			var fmtp = GetFmtpValues(sdpMd);

			//handle send remote connection
			var remoteConnections = new System.Collections.Generic.List<string>();
			foreach(var conn in sdpMd.Connections) {
				// Connections that have no address are skipped, so the list holds only real
				// addresses.
				if(conn.ConnectionAddress != null) {
					remoteConnections.Add(conn.ConnectionAddress.Address);
				}
			}
			var attribs = new System.Collections.Generic.List<SessionAttribute>();
			foreach(var attr in sdpMd.Attributes) {
				SessionAttribute sattr = new SessionAttribute(attr.Name, attr.Value);
				attribs.Add(sattr);
			}

            // The cast of the unsigned port to int wraps for values above int.MaxValue.
            return new MediaChannelDescription(sdpMd.Media.MediaTypeString, (int)sdpMd.Media.Port, sdpMd.Media.MediaProtocolString, mode, codecs, fmtp, cryptos, attribs, remoteConnections);
		}

		/// <summary>
		/// The first recvonly, sendonly or inactive attribute wins; a stream with none of them is
		/// treated as sendrecv.
		/// </summary>
		private CommunicationMode GetCommunicationMode(SDPMediaDescription sdpMd)
		{
			foreach(SDPAttribute attr in sdpMd.Attributes) {
				if(attr.Type == SDPAttributeType.ReceiveOnly) {
					return CommunicationMode.ReceiveOnly;
				}
				if(attr.Type == SDPAttributeType.SendOnly) {
					return CommunicationMode.SendOnly;
				}
				if(attr.Type == SDPAttributeType.Inactive) {
					return CommunicationMode.Inactive;
				}
			}
			return CommunicationMode.SendReceive; // default
		}

		private System.Collections.Generic.Dictionary<int,string> GetFmtpValues(SDPMediaDescription sdpMd)
		{
			var fmtp = new System.Collections.Generic.Dictionary<int,string>();
			var query = sdpMd.Attributes.Where(attr => attr is FmtpAttribute);
			foreach(var fmtpAttr in query.Cast<FmtpAttribute>()) {
                int payloadType;
                // Formats that are not numeric are ignored, and only the first fmtp line for each
                // payload type is kept.
                if (int.TryParse((fmtpAttr).Format, out payloadType))
                {
                    if (!fmtp.ContainsKey(payloadType))
                    {
                        fmtp.Add(payloadType, fmtpAttr.FormatSpecificParameters);
                    }
                }
			}
			return fmtp;
		}

		private System.Collections.Generic.List<CryptoDescription> GetCryptos(SDPMediaDescription sdpMd)
		{
			var cryptos = new System.Collections.Generic.List<CryptoDescription>();
			var query = sdpMd.Attributes.Where(attr => attr is CryptoAttribute);
			// Each crypto line whose suite the factory rejects is dropped without notice, so the
			// result may be empty while the remote still offered crypto.
			foreach(var cryptoAttr in query.Cast<CryptoAttribute>()) {
                try
                {
                    SRTPCryptoSuite suite = _cryptoSuiteFactory.CreateCryptoSuite(cryptoAttr.CryptoSuite);
                    CryptoDescription cd = new CryptoDescription(cryptoAttr.Tag, cryptoAttr.CryptoSuite, cryptoAttr.KeyParams, cryptoAttr.SessionParams, suite);
                    cryptos.Add(cd);
                }
                catch (Exception)
                {
                    //the system doesnt support the given crypto suite
                    //the sdp offer will just be ignored
                }
			}
			return cryptos;

		}

		private System.Collections.Generic.IEnumerable<CodecDescription> GetCodecs(SDPMediaDescription sdpMd, MediaType mediaType)
		{
			var codecs = new System.Collections.Generic.List<CodecDescription>();
			
			var rtpmapAttrs = sdpMd.Attributes.Where(attr => attr is RtpmapAttribute).Cast<RtpmapAttribute>();
			Type t = typeof(CodecPayloadType);
			// Codecs come back in m= format order, which keeps the remote party's preference
			// order.
			foreach(string fmt in sdpMd.Media.Fmt) {

				int itt;
				if(!int.TryParse(fmt, out itt)) {
					continue;
				}

				bool found = false;
				//use parsing like offered by the caller
				foreach(var rtpmap in rtpmapAttrs) {
					if(rtpmap.PayloadType == itt) {
						int numOfChannels = 1;
						if(rtpmap.EncodingParameters != null) {
							// Only a one-character channel count is parsed, so "2" becomes 2 while
							// "10" leaves the default of 1.
							if(rtpmap.EncodingParameters.Length == 1) {
								numOfChannels = int.Parse(rtpmap.EncodingParameters);
							}
						}
						var codecDesc = new CodecDescription((int)rtpmap.PayloadType, rtpmap.EncodingName, rtpmap.ClockRate, numOfChannels, mediaType, 0, 0, rtpmap.EncodingParameters, null);
						codecs.Add(codecDesc);
						found = true;
						break;
					}
				}
				// Without a matching rtpmap the payload type must be known to the codec factory
				// and defined in CodecPayloadType; otherwise it is dropped.
				if(!found) {
					//use default parsing
					CodecDescription codecDesc = _codecDescriptionFactory.GetCodecDescription(itt, mediaType);
					if(codecDesc != null) {
						if(Enum.IsDefined(t, itt)) {
							// Duplicate codecs coming from the default lookup are added only once.
							if(!codecs.Contains(codecDesc)) {
								codecs.Add(codecDesc);
							}
						}
					}
				}
			}
			return codecs;
		}
		/// <summary>
		/// Generates a 32-bit random identifier to the session description.
		/// </summary>
		/// <returns>32-bit random identifier in string format.</returns>
		public string GenerateSessionID()
		{			
			// Random.Next is non-negative and below int.MaxValue, so the identifier never has a
			// minus sign.
			return _random.Next().ToString();
		}

		/// <summary>
		/// Generates a 64-bit random identifier to the session description.
		/// </summary>
		/// <returns>64-bit random identifier in ulong format.</returns>
		public ulong GenerateSessionVersion()
		{
			// Despite the 64-bit type, the value always lies within 0 to int.MaxValue - 1.
			return (ulong)_random.Next();
		}
		#endregion
	}
}
