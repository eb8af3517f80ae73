using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Settings of a media channel: the codec chosen for sending, the payload types preferred in
    /// order, and for video how the sent resolution is chosen.
    /// </summary>
    public class MediaChannelConfig
    {
        public CodecDescription SelectedCodec { get; set; }

        public List<CodecPayloadType> PreferredPayloadTypes { get; set; }

        public SentVideoResolutionMode SentVideoResolutionMode { get; set; }

        /// <summary>
        /// The sent resolution when the mode is Fixed.
        /// </summary>
        public OzResolution SentVideoResolution { get; set; }

        public MediaChannelConfig()
        {
            PreferredPayloadTypes = new List<CodecPayloadType>();
        }
    }
}
