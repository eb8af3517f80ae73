/*
 * Gives audio the timed AudioDataBuffer and every other media type the pass-through
 * SimpleMediaBuffer.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class MediaDataBufferFactory
    {
        public static IRTPMediaDataBuffer Create(MediaType mediaType)
        {
            if (mediaType == MediaType.Audio)
                return new AudioDataBuffer();

            return new SimpleMediaBuffer();
        }
    }
}
