/*
 * Converts between CodecInfo and CodecDescription, carrying payload type, name, sample rate and
 * media type across.
 */
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public static class CodecInfoEx
    {
        public static CodecDescription ToCodecDescription(this CodecInfo codecInfo)
        {
            // Channel count is fixed at 1, and the remaining fields get zero, an empty string or
            // null.
            return new CodecDescription(
                codecInfo.PayloadType,
                codecInfo.CodecName,
                codecInfo.SampleRate,
                1,
                codecInfo.MediaType.AsMediaType(),
                0,
                0,
                string.Empty,
                null);
        }

        public static CodecInfo ToCodecInfo(this CodecDescription desc)
        {
            var codecInfo = new CodecInfo(desc.CodecPayloadType, desc.Name, desc.SampleRate, true, desc.MediaType.AsCodecType());
            return codecInfo;
        }

    }
}
