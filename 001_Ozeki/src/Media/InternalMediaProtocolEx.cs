namespace Ozeki.Media
{
    /// <summary>
    /// This class contains extension methods for the enum MediaProtocol.     
    /// </summary>
    public static class InternalMediaProtocolEx
    {
        /// <summary>
        /// Gets the protocol as a string representation.
        /// </summary>
        /// <param name="proto">The protocol to convert.</param>
        /// <returns>The string representation of the protocol as specified and known by SDP.</returns>
        public static string AsString(this MediaProtocol proto)
        {
            switch(proto)
            {
                case MediaProtocol.RTP_AVP:
                    {
                        return "RTP/AVP";
                    }
                case MediaProtocol.RTP_SAVP:
                    {
                        return "RTP/SAVP";
                    }
                case MediaProtocol.TCP_RTP:
                    {
                        return "TCP/RTP";
                    }
                case MediaProtocol.UDP:
                    {
                        return "udp";
                    }
				
                // Unknown protocols, Extension among them, are written as RTP/AVP, so extension
                // protocol text cannot be reproduced from the enum alone.
                default:
                    {
                        return "RTP/AVP";
                    }
            }
        }

        /// <summary>
        /// Parses (case insensitive) a media protocol from a string.
        /// </summary>
        /// <param name="val">The string to parse from.</param>
        /// <returns>The protocol enum value on success, otherwise, <see cref="MediaProtocol.Extension"/>.</returns>
        public static MediaProtocol FromString(string val)
        {
            // Matching ignores case and surrounding whitespace; a null input throws.
            val = val.ToUpper().Trim();

            if(val == "UDP")
            {
                return MediaProtocol.UDP;
            }
            if(val == "RTP/AVP")
            {
                return MediaProtocol.RTP_AVP;
            }
            if(val == "RTP/SAVP")
            {
                return MediaProtocol.RTP_SAVP;
            }
            if(val == "TCP/RTP")
            {
                return MediaProtocol.TCP_RTP;
            }
            return MediaProtocol.Extension;
        }
    }
}
