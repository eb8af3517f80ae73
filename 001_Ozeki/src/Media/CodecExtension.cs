/*
 * Builds a CodecDescription from an ICodec's own properties, casting its payload type enum to int
 * and passing null for the argument before the fmtp string.
 */
namespace Ozeki.Media
{
    public static class CodecExtension
    {
        public static CodecDescription AsCodecDescription(this ICodec codec)
        {
            return new CodecDescription(
                (int) codec.PayloadType, 
                codec.EncodingName, 
                codec.SampleRate, 
                codec.Channels, 
                codec.MediaType, 
                codec.Bitrate,
                codec.PacketizationTime,
                null,
                codec.GetFmtp());
        }
    }
}
