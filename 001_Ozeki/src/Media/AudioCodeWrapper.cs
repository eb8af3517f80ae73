/*
 * Wraps an ICodec so it can act as both an audio encoder and an audio decoder. Encode accepts only
 * L16_LE_mono input. It pushes the bytes into a byte-pool media buffer sized from the input
 * format, and it encodes only when the buffer hands back data. In every other case Encode returns
 * null. Decode passes bytes straight to the codec. Dispose sets the disposed flag atomically and
 * releases the buffer and the codec, after which Encode returns null.
 */
using System;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class AudioCodeWrapper : DisposableClass, IAudioEncoder, IAudioDecoder
    {
        private ICodec codec;
        private AudioFormat format;
        private IMediaBuffer mediaBuffer;
        private int disposed;

        public AudioCodeWrapper(ICodec codec, AudioFormat format)
        {
            this.format = format;
            this.codec = codec;
            // The buffer size comes from GetInputFormat, which reads format, so format must be
            // assigned before this line.
            this.mediaBuffer = MediaBuffer.Create(MediaBufferType.BytePool,
                GetInputFormat().GetByteSize());
        }

        public AudioData Encode(AudioData data)
        {
            if (disposed == 1)
                return null;

            try
            {
                // Input of any other audio type gives null rather than an exception.
                if (data.Format.AudioCodecType != AudioType.L16_LE_mono)
                    return null;

                mediaBuffer.Put(data.Data);

                var bufferedData = mediaBuffer.Get();

                if (bufferedData == null)
                    return null;


                byte[] encodedData = null;
                // encodedData stays null unless the codec call completes its assignment, and that
                // null becomes the return value below.
                NativeExceptions.Try(() => { encodedData = codec.Encode(bufferedData); });

                if (encodedData == null)
                    return null;

                // The output carries the wrapped codec's format and the timestamp of this call's
                // input.
                return new AudioData(format, encodedData, data.Timestamp);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike Encode, this method checks neither disposal nor the input type, and exceptions
        /// from the codec reach the caller.
        /// </summary>
        public AudioData Decode(AudioData data)
        {
            var decodedData = codec.Decode(data.Data);
            return new AudioData(GetOutputFormat(), decodedData, data.Timestamp);
        }

        protected override void Dispose(bool disposing)
        {
            // Exchange returns the previous value, so only the first caller sees 0 and releases
            // resources; repeated or concurrent calls return at once.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;

            mediaBuffer.Dispose();

            var codecDisposable = codec as IDisposable;

            if (codecDisposable != null)
            {
                codecDisposable.Dispose();
            }
        }

        /// <summary>
        /// Keeps the wrapped format's channels and bitrate but declares L16_LE_mono. A G722 format
        /// declared at 8000 Hz, for example, yields 16000 Hz PCM.
        /// </summary>
        public AudioFormat GetInputFormat()
        {
            var rate = format.SampleRate;
            if (format.AudioCodecType == AudioType.G722)
                rate = 16000;

            return new AudioFormat(rate, format.Channels, format.BitRate, AudioType.L16_LE_mono);
        }

        public AudioFormat GetOutputFormat()
        {
            var rate = format.SampleRate;
            // Chooses the G722 rate from the codec's payload type rather than from
            // format.AudioCodecType, the value GetInputFormat checks.
            if(codec.PayloadType == CodecPayloadType.G722)
                rate = 16000;

            return new AudioFormat(rate, format.Channels, format.BitRate, AudioType.L16_LE_mono);
        }
    }
}
