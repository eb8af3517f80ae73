/*
 * Converts SDP media types to and from the media name on an "m=" line, and to and from the
 * separate MediaType enum. Known names map to their own members. Everything else collapses to
 * Extension, or to MediaType.Unknown on the MediaType side, so an unrecognised media name is not
 * preserved through these conversions.
 */
namespace Ozeki.Media
{
    using System;

    /// <summary>
    /// Defines the supported media types in a sdp packet.
    /// </summary>
    public enum SDPMediaType
    {
        /// <summary>
        /// Audio media.
        /// </summary>
        Audio,

        /// <summary>
        /// Video media.
        /// </summary>
        Video,

        /// <summary>
        /// Text media.
        /// </summary>
        Text,

        /// <summary>
        /// Application media.
        /// </summary>
        Application,

        /// <summary>
        /// Message media.
        /// </summary>
        Message,

        /// <summary>
        /// For any other media type.
        /// </summary>
        Extension
    }

    public static class SDPMediaTypeEx
    {
        public static string AsString(this SDPMediaType type)
        {
            switch (type)
            {
                case SDPMediaType.Audio:
                    return "audio";
                case SDPMediaType.Video:
                    return "video";
                case SDPMediaType.Text:
                    return "text";
                case SDPMediaType.Application:
                    return "application";
                case SDPMediaType.Message:
                    return "message";
                default:
                    // Extension prints as the literal "extension"; the original unknown name is
                    // not kept anywhere.
                    return "extension";
            }
        }

        public static SDPMediaType FromString(string media)
        {
            // Trims and lowercases first, so " Video " maps to Video; a null media throws here.
            media = media.ToLower().Trim();
            if (media.Equals("audio"))
            {
                return SDPMediaType.Audio;
            }
            else if (media.Equals("video"))
            {
                return SDPMediaType.Video;
            }
            else if (media.Equals("application"))
            {
                return SDPMediaType.Application;
            }
            else if (media.Equals("text"))
            {
                return SDPMediaType.Text;
            }
            else if (media.Equals("message"))
            {
                return SDPMediaType.Message;
            }

            // Any unmatched name, e.g. "image", falls back to Extension.
            return SDPMediaType.Extension;
        }

        public static MediaType ToMediaType(this SDPMediaType type)
        {
            switch (type)
            {
                case SDPMediaType.Application:
                    return MediaType.Application;
                case SDPMediaType.Audio:
                    return MediaType.Audio;
                case SDPMediaType.Message:
                    return MediaType.Message;
                case SDPMediaType.Text:
                    return MediaType.Text;
                case SDPMediaType.Video:
                    return MediaType.Video;
                // Extension has no MediaType counterpart and becomes Unknown; ToSDPMediaType turns
                // Unknown back into Extension.
                default:
                    return MediaType.Unknown;
            }
        }

        public static SDPMediaType ToSDPMediaType(this MediaType type)
        {
            switch (type)
            {
                case MediaType.Application:
                    return SDPMediaType.Application;
                case MediaType.Audio:
                    return SDPMediaType.Audio;
                case MediaType.Message:
                    return SDPMediaType.Message;
                case MediaType.Text:
                    return SDPMediaType.Text;
                case MediaType.Video:
                    return SDPMediaType.Video;
                default:
                    // Any MediaType without a case here, including Unknown, becomes Extension.
                    return SDPMediaType.Extension;
            }
        }
    }
}
