using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// This class contains extension methods for the class MediaChannelDescription. 
    /// These extensions do not modify the basic functionalities of the class.    
    /// </summary>
    public static class MediaChannelDescriptionEx
    {
        /// <summary>
        /// Starts media on a media channel.
        /// </summary>
        /// <param name="mcd">Media channel to enable.</param>
        public static void Enable(this MediaChannelDescription mcd)
        {
            // Enabling restores the saved port and also forces sendrecv, overwriting any earlier
            // direction.
            mcd.Port = mcd.RealPort;
            mcd.CommunicationMode = CommunicationMode.SendReceive;
        }

        /// <summary>
        /// Stops media on a media channel.
        /// </summary>
        /// <param name="mcd">Media channel to disable.</param>
        public static void Disable(this MediaChannelDescription mcd)
        {
            // Only Port is cleared; RealPort and the direction stay as they were, so Enable can
            // bring the port back.
            mcd.Port = 0;
        }

        /// <summary>
        /// Updates the media port used in a media channel.
        /// </summary>
        /// <param name="mcd">Media channel to set port on.</param>
        /// <param name="port">New port number to set.</param>
        public static void SetPort(this MediaChannelDescription mcd, int port)
        {
            // Both ports are set here; setting only Port would let a later Enable revert it.
            mcd.Port = port;
            mcd.RealPort = port;
        }

        /// <summary>
        /// Searches for the media format description string (fmtp) with the input payload type.
        /// </summary>
        /// <param name="mcd">Media channel to retrieve the parameters from.</param>
        /// <param name="payloadType">Payload type of the requested media format description.</param>
        /// <returns>Returns with the media format description if possible, otherwise null.</returns>
        public static string GetFmtpString(this MediaChannelDescription mcd, int payloadType)
        {
            if (mcd.MediaFormats.ContainsKey(payloadType))
            {
                return mcd.MediaFormats[payloadType];
            }
            return null;
        }

        internal static MediaChannelDescription Clone(this MediaChannelDescription mcd)
        {
            // The copy has fresh collections, but the codec, crypto and attribute objects are
            // shared with the source. RealPort is carried over explicitly because the constructor
            // would set it to the current Port, which may be 0.
            return new MediaChannelDescription(mcd.MediaTypeString, 
                mcd.Port, 
                mcd.MediaProtocolString,
                mcd.CommunicationMode,
                mcd.SupportedCodecs, 
                mcd.MediaFormats, 
                mcd.AvailableCryptos,
                mcd.Attributes, 
                mcd.Connections) { RealPort = mcd.RealPort };
        }

        ///<summary>
        /// This function returns true if the channelDesc media channel description can send media.
        ///</summary>
        public static bool CanSendMedia(this MediaChannelDescription channelDesc)
        {
            // Sending needs a non-zero port and a direction of sendrecv, sendonly or unknown.
            if(channelDesc.CommunicationMode == CommunicationMode.Inactive)
            {
                return false;
            }
            if(channelDesc.CommunicationMode == CommunicationMode.ReceiveOnly)
            {
                return false;
            }
            if(channelDesc.Port == 0)
            {
                return false;
            }

            return true;
        }

        ///<summary>
        /// This function returns the true if the channelDesc media channel description can receive media, false otherwise.
        ///</summary>
        public static bool CanReceiveMedia(this MediaChannelDescription channelDesc)
        {
            // Receiving needs a non-zero port and a direction of sendrecv, recvonly or unknown.
            if(channelDesc.CommunicationMode == CommunicationMode.SendOnly)
            {
                return false;
            }
            if(channelDesc.CommunicationMode == CommunicationMode.Inactive)
            {
                return false;
            }
            if(channelDesc.Port == 0)
            {
                return false;
            }

            return true;
        }
    }
}
