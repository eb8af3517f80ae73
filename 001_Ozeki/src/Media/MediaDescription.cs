using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// This class contains the information which is sent and received to negotiate one side of the media transport. A media connection consists in general of one media channel for audio, and an optional one for video.
    /// </summary>
    public class MediaDescription
    {
        #region Properties
        #region Public properties
        /// <summary>
        /// The session name of the media description.
        /// </summary>
        public string SessionName { get; set; }
        /// <summary>
        /// Media connection refers the IPv4 address of the phone's media interface, which receives the data. It has the form of a dotted-decimal format of four numbers separated by periods, whose values range from 0 to 255.
        /// </summary>
        public string Connection { get; internal set; }
        /// <summary>
        /// The origin IPv4 address.
        /// </summary>
        public Origin Origin { get; set; }

        /// <summary>
        /// Contains the media channel descriptions.
        /// </summary>
        public List<MediaChannelDescription> MediaChannels { get; private set; }
        /// <summary>
        /// Attributes of the media description. See <see cref="SessionAttribute"/>
        /// </summary>
        public IEnumerable<SessionAttribute> Attributes { get; private set; }

        /// <summary>
        /// Gets the current media types. 
        /// </summary>
        public IEnumerable<MediaType> ActiveMediaTypes
        {
            get
            {
                List<MediaType> activeTypes = new List<MediaType>();
                foreach( var md in this.MediaChannels )
                {
                    // A channel counts as active when its port is non-zero and it is not inactive;
                    // sendonly and recvonly channels are included.
                    if( md.Port != 0 && md.CommunicationMode != CommunicationMode.Inactive )
                    {
                        activeTypes.Add( md.MediaType );
                    }
                }

                return activeTypes;
            }
        }
        #endregion
        #endregion


        #region Constructors

        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        /// <param name="sessionName">The name of the session.</param>
        /// <param name="origin">Origin address of the media.</param>
        /// <param name="connection">The remote connection point.</param>
        /// <param name="channels">Media channel descriptions.</param>
        public MediaDescription(string sessionName, Origin origin, string connection, List<MediaChannelDescription> channels)
            : this( sessionName, origin, connection, channels, null )
        {
        }

        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        /// <param name="sessionName">The name of the session.</param>
        /// <param name="origin">Origin address of the media.</param>
        /// <param name="connection">The remote connection point.</param>
        /// <param name="channels">Media channel descriptions.</param>
        /// <param name="attributes">Media session attributes.</param>
        public MediaDescription(string sessionName, Origin origin, string connection, List<MediaChannelDescription> channels, IEnumerable<SessionAttribute> attributes)
        {
            this.SessionName = sessionName;
            this.Origin = origin;
            this.Connection = connection;
            this.MediaChannels = channels;
            this.Attributes = attributes ?? new List<SessionAttribute>();
        }

        #endregion

        #region Methods 
        /// <summary>
        /// Returns the connection in the media description.
        /// </summary>
        /// <returns>The connection address.</returns>
        public string GetConnection()
        {
            // The session-level address wins, and the first channel's first address is the
            // fallback.
            if(!string.IsNullOrEmpty(this.Connection)) {
                return this.Connection;
            }

            if(this.MediaChannels.Count == 0) {
                return null;
            }

            if(this.MediaChannels[0].Connections.Count == 0) {
                return null;
            }

            return this.MediaChannels[0].Connections[0];
        }

        /// <summary>
        /// This function returns the remote address of a media channel at the given index. If no remote channel is set the
        /// remote address will be the standard SDP media connection parameter. If there is no such parameter sets the remote address to loopback 
        /// (127.0.0.1).
        /// </summary>
        /// <param name="channelIndex">The index of the media channel in the MediaDescription.</param>
        public string GetChannelRemoteAddress(int channelIndex)
        {
            MediaChannelDescription mcd = null;
            // An index out of range, including a negative one, falls through to the session or
            // loopback address instead of throwing.
            if(this.MediaChannels.Count > channelIndex) {
                mcd = this.MediaChannels[channelIndex];
            }
            return GetChannelRemoteAddress(mcd);
        }

        /// <summary>
        /// This function returns the remote address of a media channel at the given index. If no remote channel is set the
        /// remote address will be the standard SDP media connection parameter. If there is no such parameter sets the remote address to loopback 
        /// (127.0.0.1).
        /// </summary>
        /// <param name="channelDesc">The MediaChannelDescription in the Sdp.</param>
        public string GetChannelRemoteAddress(MediaChannelDescription channelDesc)
        {

            if(channelDesc != null)
                {
                if(channelDesc.Connections.Count != 0)
                {

                    string conn = channelDesc.Connections[0];
                    if(string.IsNullOrEmpty(conn) == false)
                    {
                        return conn;
                    }
                }
            }
            // Without any address the result is loopback, never null.
            if(string.IsNullOrEmpty(this.Connection))
            {
                return "127.0.0.1";
            }

            return this.Connection;
        }

        /// <summary>
        /// Gets the codec description of a media type and a payload type.
        /// </summary>
        /// <param name="mediaType">The media type to get the codec description.</param>
        /// <param name="payloadType">The payload type to search in.</param>
        /// <returns>Returns the codec description if it was found, otherwise null.</returns>
        public CodecDescription GetCodecDescription(MediaType mediaType, int payloadType)
        {
            foreach (MediaChannelDescription mediaChannelDescription in this.MediaChannels)
            {
                // Only the first channel of the requested media type is searched; later channels
                // of the same type are never examined.
                if(mediaChannelDescription.MediaType == mediaType)
                {
                    // search for the codec with payload type (ascending order)
                    foreach(var codec in mediaChannelDescription.SupportedCodecs)
                    {
                        if(codec.CodecPayloadType == payloadType)
                        {
                            return codec;
                        }
                    }

                    //no such codec
                    return null;
                }
            }

            //no such media type
            return null;
        }

        /// <summary>
        /// Gets the communication mode for the first audio media channel. If there is no audio channel, 
        /// the mode will be unknown.
        /// </summary>
        public CommunicationMode GetCommunicationMode()
        {
            if(this.MediaChannels == null) {
                return CommunicationMode.Unknown;
            }
            foreach(var mcd in MediaChannels)
            {
                // Only audio is checked; a description with only video gives Unknown.
                if(mcd.MediaType == MediaType.Audio)
                {
                    return mcd.CommunicationMode;
                }
            }
            return CommunicationMode.Unknown;
        }
        #endregion
    }
}
