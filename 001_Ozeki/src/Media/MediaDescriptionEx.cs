using System.Collections.Generic;
using System.Net;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Media
{
    /// <summary>
    /// This class contains extension methods for the class MediaDescription. 
    /// These extensions do not modify the basic functionalities of the class.    
    /// </summary>
    public static class MediaDescriptionEx
    {
        /// <summary>
        /// Clones a media description.
        /// </summary>
        /// <param name="mediaDescription">Original media description to get values from.</param>
        /// <returns>New clone object with the values of the input.</returns>
        public static MediaDescription Clone(this MediaDescription mediaDescription)
        {
            if(mediaDescription == null) {
                return null;
            }

            // Origin must be non-null here, or this call fails.
            Origin origin = mediaDescription.Origin.Clone();

            List<MediaChannelDescription> channels = new List<MediaChannelDescription>();
            foreach(MediaChannelDescription input in mediaDescription.MediaChannels)
            {
                channels.Add(input.Clone());
            }

            List<SessionAttribute> attributes = new List<SessionAttribute>();
            foreach(SessionAttribute input in mediaDescription.Attributes)
            {
                // Attributes are copied one by one so that the clone does not share
                // SessionAttribute instances.
                attributes.Add(input.Clone());
            }

            MediaDescription md = new MediaDescription(mediaDescription.SessionName, origin, 
                mediaDescription.Connection, channels, attributes);

            return md;
        }

        /// <summary>
        /// Gets the fmtp value from the <see cref="MediaChannelDescription"/> of the given <see cref="Ozeki.Common.MediaType"/>.
        /// </summary>
        /// <param name="mediaDescription">The media description to get the fmtp value from.</param>
        /// <param name="mediaType">The <see cref="Ozeki.Common.MediaType"/> to search.</param>
        /// <param name="payloadType">The payload type to query fmtp for.</param>
        public static string GetFmtpString(this MediaDescription mediaDescription, MediaType mediaType, int payloadType)
        {
            foreach(MediaChannelDescription mcd in mediaDescription.MediaChannels)
            {
                // As with GetChannelDescription, the first channel of the given type decides the
                // result, even when a later one has the fmtp.
                if(mcd.MediaType == mediaType)
                {
                    if(mcd.MediaFormats.ContainsKey(payloadType))
                    {
                        return mcd.MediaFormats[payloadType];
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Get the first MediaChannelDescription with the MediaType from the input MediaDescription.
        /// </summary>
        /// <param name="mediaDescription">The MediaDescription to get the channel description from.</param>
        /// <param name="mediaType">The type of the medium to get the channel description for.</param>
        public static MediaChannelDescription GetChannelDescription(this MediaDescription mediaDescription, MediaType mediaType)
        {
            foreach(MediaChannelDescription mcd in mediaDescription.MediaChannels)
            {
                if(mcd.MediaType == mediaType)
                {
                    return mcd;
                }
            }
            return null;
        }

        ///<summary>
        /// This function returns the local IP address of the given IP address.
        ///</summary>
        public static string GetLocalAddressToConnection(this MediaDescription mediaOffer)
        {
            if(mediaOffer == null)
            {
                return null;
            }

            string connection = mediaOffer.GetConnection();
            if(connection == null)
            {
                return null;
            }

            IPAddress address;
            // An address that fails to parse leaves address null, which the check below turns into
            // a null result.
            IPAddress.TryParse(connection, out address);
            if(address == null)
            {
                return null;
            }

            NetworkInfo netInfo = address.GetNetworkInformation();
            if(netInfo.LocalAddress == null)
            {
                return null;
            }

            return netInfo.LocalAddress.ToString();
        }

        /// <summary>
        /// Sets the remote address in the media description.
        /// </summary>
        /// <param name="mediaDescription">The media description to set the remote address in.</param>
        /// <param name="connection">String representation of the remote address.</param>
        public static void SetConnection(this MediaDescription mediaDescription, string connection)
        {
            mediaDescription.Connection = connection;
        }
    }
}
