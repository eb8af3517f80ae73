/*
 * Holds one media channel's type, the codec used for each direction and a relay flag. The relay
 * flag starts false and can be changed later.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    [System.Obsolete("Refactor: majd ezt is egysegesre kellene tenni a LocalCall-nal")]
    public class CallMediaChannelInfo
    {
        public MediaType MediaType { get; private set; }

        public CodecDescription Encoder { get; set; }

        public CodecDescription Decoder { get; set; }

        public bool RelayedMedia { get; set; }


        public CallMediaChannelInfo(MediaType mediaType)
        {
            MediaType = mediaType;
            RelayedMedia = false;
        }
    }
}
