/*
 * Translates between MediaType and CodecMediaType. Audio and Video map to their counterparts in
 * both directions, and every other value becomes Unknown, so a round trip keeps Audio and Video
 * but collapses all other members into Unknown.
 */
namespace Ozeki.Media
{
    public static class CodecTypeEx
    {
        public static CodecMediaType AsCodecType(this MediaType type)
        {
            switch (type)
            {
                case MediaType.Audio:
                    return CodecMediaType.Audio;
                case MediaType.Video:
                    return CodecMediaType.Video;
                default:
                    return CodecMediaType.Unknown;
            }
        }

        public static MediaType AsMediaType(this CodecMediaType type)
        {
            switch (type)
            {
                case CodecMediaType.Audio:
                    return MediaType.Audio;
                case CodecMediaType.Video:
                    return MediaType.Video;
                default:
                    return MediaType.Unknown;
            }
        }
    }
}
