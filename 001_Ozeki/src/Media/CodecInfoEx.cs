/*
 * Converts a CodecDescription into a CodecInfo that is always enabled, mapping its MediaType to
 * CodecMediaType.
 */
namespace Ozeki.Media
{
    public static class CodecInfoEx
    {
        public static CodecInfo ToCodecInfo(this CodecDescription desc)
        {
            return new CodecInfo(desc.CodecPayloadType, desc.Name, desc.SampleRate, true, desc.MediaType.AsCodecType());
        }
    }
}
