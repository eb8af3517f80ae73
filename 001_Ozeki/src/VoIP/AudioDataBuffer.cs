/*
 * Paces outgoing audio: Put accepts only AudioData that matches the current format and stores its
 * bytes, and the base class timer later pulls fixed-size chunks and wraps them as AudioData.
 * UpdateSelectedCodec swaps the format on a codec change, retunes the timer period and rebuilds
 * the buffer to the new chunk size.
 */
using Ozeki.Media;
using System;

namespace Ozeki.VoIP
{
    internal class AudioDataBuffer : VoIPMediaDataBuffer
    {
        /// <summary>
        /// Stays null until the constructor body runs, but the base constructor has already started
        /// the timer by then, which is why GetPacketizationTime checks for null.
        /// </summary>
        private AudioFormat _mediaFormat = null;

        public AudioDataBuffer()
        {
            _mediaFormat = new AudioFormat();

            UpdateBufferDataSize();
        }

        public override bool Put(MediaData data)
        {
            if (data.MediaType != MediaType.Audio)
                return false;

            AudioData audioData = data as AudioData;
            if (audioData == null)
                return false;

            // Packetization time is not compared, so data with another packetization is still
            // accepted.
            if (!IsValidFormat(audioData.Format))
                return false;

            Buffer.Put(data.Data);
            return true;
        }

        public override bool UpdateSelectedCodec(CodecDescription newSelectedCodec, ChannelMediaStrategy mediaStrategy)
        {
            lock (Sync)
            {
                int payloadType = newSelectedCodec.CodecPayloadType;

                AudioFormat newAudioFormat = mediaStrategy.GetAudioFormat(payloadType);
                if (newAudioFormat == null)
                    return false;

                CurrentPayloadType = payloadType;
                // The payload type has already changed above, so an equal format keeps the
                // existing buffer and its queued data.
                if (_mediaFormat.Equals(newAudioFormat))
                    return true;

                if (newAudioFormat.PacketizationTime != _mediaFormat.PacketizationTime)
                    Timer.Period = newAudioFormat.PacketizationTime;

                _mediaFormat = newAudioFormat;
                UpdateBufferDataSize();
                return true;
            }
        }

        protected override MediaData CreateVoIPMediaData(byte[] data, uint systemTime)
        {
            return new AudioData(_mediaFormat, data, systemTime);
        }

        protected override int GetOutputDataSize()
        {
            // Bytes per packet, with BitRate divided by 8 as bytes per sample: 20 ms, 8000 Hz,
            // BitRate 16 and one channel give 20*8000*2*1/1000 = 320. A BitRate under 8 gives 0,
            // and UpdateBufferDataSize then creates no buffer.
            return _mediaFormat.PacketizationTime * _mediaFormat.SampleRate * (_mediaFormat.BitRate / 8) * _mediaFormat.Channels / 1000;
        }

        protected override int GetPacketizationTime()
        {
            return _mediaFormat != null ? _mediaFormat.PacketizationTime : 0;
        }

        private bool IsValidFormat(AudioFormat format)
        {
            if (_mediaFormat.SampleRate != format.SampleRate)
                return false;

            if (_mediaFormat.BitRate != format.BitRate)
                return false;

            if (_mediaFormat.Channels != format.Channels)
                return false;

            return true;
        }
    }
}
