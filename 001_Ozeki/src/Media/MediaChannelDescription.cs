using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Media channel description is used to establish a media channel. It describes the desired features of the
    /// future channel.
    /// </summary>
    public class MediaChannelDescription
    {
        #region Properties
        #region Public properties
        /// <summary>
        /// Gets the type of the media as a string.
        /// </summary>
        public string MediaTypeString { get; private set; }
        /// <summary>
        /// Gets the media protocol as a string.
        /// </summary>
        public string MediaProtocolString { get; private set; }
        /// <summary>
        /// Gets the type of the media.
        /// </summary>
        public MediaType MediaType { get; private set; }
        ///<summary>
        ///The media port to send RTP packets. See <see cref = "RealPort">RealPort</see>
        ///</summary>
        public int Port { get; internal set; }
        /// <summary>
        /// Gets the protocol, the media to send.
        /// </summary>
        public MediaProtocol MediaProtocol { get; private set; }
        /// <summary>
        /// Gets the list of supported media codecs.
        /// </summary>
        public List<CodecDescription> SupportedCodecs { get; private set; }
        /// <summary>
        /// Get or set the communication mode of the media channel desciption. See <see cref="CommunicationMode"/>.
        /// </summary>
        public CommunicationMode CommunicationMode { get; set; }
        /// <summary>
        /// Gets the dictionary of media format parameters.
        /// </summary>
        public Dictionary<int, string> MediaFormats { get; private set; }
        /// <summary>
        /// Gets the media connections.
        /// </summary>
        public List<string> Connections { get; private set; }
        /// <summary>
        /// Gets the available crypto descriptions for media encryption.
        /// </summary>

        public List<CryptoDescription> AvailableCryptos
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the media channel attributes.
        /// </summary>

        public List<SessionAttribute> Attributes
        {
            get;
            private set;
        }
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        /// <param name="mediaType">The string representation of the media type.</param>
        /// <param name="port">The media port of the object.</param>
        /// <param name="mediaProtocol">The string representation of the media protocol.</param>
        /// <param name="communicationMode">Communication mode of the object.</param>
        public MediaChannelDescription(string mediaType, int port, string mediaProtocol, CommunicationMode communicationMode)
        {
            // The media type enum is derived from the string, while the original string is kept
            // for writing it back unchanged.
            this.MediaType                  = SDPMediaTypeEx.ToMediaType( SDPMediaTypeEx.FromString( mediaType ) );
            this.MediaTypeString            = mediaType;
            this.Port                       = port;
            // RealPort starts equal to Port so that a later Disable and Enable can restore it.
            this.RealPort                   = port;
            // Protocols that are not recognized become Extension; MediaProtocolString keeps the
            // exact text.
            this.MediaProtocol              = InternalMediaProtocolEx.FromString( mediaProtocol );
            this.MediaProtocolString        = mediaProtocol;
            this.CommunicationMode          = communicationMode;
            // Every collection is created empty, never null, so readers can enumerate without null
            // checks.
            this.SupportedCodecs            = new List<CodecDescription>();
            this.MediaFormats               = new Dictionary<int, string>();
            this.Connections                = new List<string>();
            this.AvailableCryptos = new List<CryptoDescription>();
            this.Attributes                 = new List<SessionAttribute>();
        }

        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        /// <param name="mediaType">The type of media.</param>
        /// <param name="port">The media port of the object.</param>
        /// <param name="mediaProtocol">The protocol of the media.</param>
        /// <param name="commMode">Communication mode of the object.</param>
        /// <param name="codecs">The enumerable object of supported media formats.</param>
        /// <param name="fmtpValues">Dictionary of format parameters.</param>
        /// <param name="cryptos">Available crypto descriptions.</param>
        public MediaChannelDescription(MediaType mediaType, int port, MediaProtocol mediaProtocol,
            CommunicationMode commMode, IEnumerable<CodecDescription> codecs,
            Dictionary<int, string> fmtpValues, IEnumerable<CryptoDescription> cryptos)
            : this(SDPMediaTypeEx.AsString(mediaType.ToSDPMediaType()), port, mediaProtocol.AsString(), commMode, 
            codecs, fmtpValues, cryptos, null, null)
        {
        }

        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        /// <param name="mediaType">The string representation of the media type.</param>
        /// <param name="port">The media port of the object.</param>
        /// <param name="mediaProtocol">The string reprsentation of the media protocol.</param>
        /// <param name="commMode">Communication mode of the object.</param>
        /// <param name="codecs">The enumerable object of supported media formats.</param>
        /// <param name="fmtpValues">Dictionary of format parameters.</param>
        /// <param name="cryptos">Available crypto descriptions.</param>
        /// <param name="attributes">The attributes in the session.</param>
        /// <param name="connections">The remote connection.</param>
        public MediaChannelDescription(string mediaType, int port, string mediaProtocol, CommunicationMode commMode,
            IEnumerable<CodecDescription> codecs, Dictionary<int, string> fmtpValues, 
            IEnumerable<CryptoDescription> cryptos, IEnumerable<SessionAttribute> attributes, IEnumerable<string> connections)
            : this(mediaType, port, mediaProtocol, commMode)
        {
            // The inputs are copied into the new collections, so later changes to the source
            // sequences do not affect this object. The elements themselves are shared.
            if(codecs != null) {
                foreach(var c in codecs) {
                    this.SupportedCodecs.Add(c);
                }
            }
            if(fmtpValues != null) {
                foreach(var fmtp in fmtpValues) {
                    // Add throws if fmtpValues repeats a key; a dictionary source cannot.
                    this.MediaFormats.Add(fmtp.Key, fmtp.Value);
                }
            }
            if(cryptos != null) {
                foreach(var c in cryptos) {
                    this.AvailableCryptos.Add(c);
                }
            }
            if(attributes != null) {
                foreach(var attr in attributes) {
                    this.Attributes.Add(attr);
                }
            }
            if(connections != null) {
                foreach(var conn in connections) {
                    this.Connections.Add(conn);
                }
            }
        }
        #endregion

		/// <summary>
		/// Temporary field contains the real media port. Remains the same when the port is set to zero.
		/// </summary>
		internal int RealPort {get;set;}
    }
}
