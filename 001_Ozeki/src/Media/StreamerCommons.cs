/*
 * Building blocks for pushing audio through handlers. AudioDataReceivedArgs wraps one AudioData
 * for events. AudioForwarder relays every received frame to its own output. AudioStreamPlayback is
 * a timer-driven sender: LoadStream or SetPlaybackWaveStream sizes one packet buffer from the wave
 * format and the interval. On each TimerTick, GetAudioData refills that buffer from the stream,
 * and the buffer is sent with the tick's timestamp. Sync guards each tick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Common;

namespace Ozeki.Media
{
    public class AudioDataReceivedArgs : EventArgs
    {
        public AudioData Data { get; private set; }

        public AudioDataReceivedArgs(AudioData data)
        {
            Data = data;
        }
    }
    public class AudioForwarder : AudioHandler
    {
        /// <summary>
        /// Reports the first receive format, or a default AudioFormat when none is set.
        /// </summary>
        public override AudioFormat GetAudioFormat()
        {
            if (ReceiveFormats != null && ReceiveFormats.Count > 0)
            {
                return ReceiveFormats[0];
            }
            return new AudioFormat();
        }

        public override void OnDataReceived(object sender, AudioData data)
        {
            SendData(data);
        }
        /// <summary>
        /// The null argument is cast so the base constructor overload taking a format list is
        /// chosen.
        /// </summary>
        public AudioForwarder() : base((List<AudioFormat>)null) { }
    }
    public abstract class AudioStreamPlayback : TimerBasedMediaStreamHandler
    {
        private bool loop;
        private readonly bool cached;
        private int bufferSize;

        protected AudioFormat MediaFormat { get; set; }
        protected byte[] buffer;

        public bool Loop { get { return loop; } protected set { loop = value; } }
        public bool Cached { get { return cached; } }

        protected abstract WaveFileStream LoadReader(Stream stream);

        protected AudioStreamPlayback(WaveFormat format, uint packetizationTime)
            : base(packetizationTime)
        {
            // Bytes per packet equal interval times sample rate times bytes per sample times
            // channels, divided by 1000. For example, 20 ms at 8000 Hz, 16 bits, mono gives
            // 20*8000*2*1/1000 = 320 bytes.
            bufferSize = (int)(Interval * format.SampleRate * (format.BitsPerSample / 8) * format.Channels) / 1000;
            buffer = new byte[bufferSize];
            MediaFormat = WaveFormatEx.AsVoIPMediaFormat(format, (int)packetizationTime);
        }

        protected AudioStreamPlayback(string audioFilePath) : this(audioFilePath, false, false)
        {
        }

        protected AudioStreamPlayback(string audioFilePath, bool repeat, bool cacheStream) : this(File.OpenRead(audioFilePath), repeat, cacheStream)
        {
        }

        protected AudioStreamPlayback(string audioFilePath, bool repeat, bool cacheStream, uint packetizationTime)
            : this(File.OpenRead(audioFilePath), repeat, cacheStream, packetizationTime)
        {
        }

        protected AudioStreamPlayback(Stream stream) : this(stream, false, false)
        {
        }

        protected AudioStreamPlayback(Stream stream, bool repeat, bool cacheStream) : this(stream, repeat, cacheStream, 20)
        {
        }

        /// <summary>
        /// No stream is loaded here, so buffer stays unset until LoadStream or
        /// SetPlaybackWaveStream is called.
        /// </summary>
        protected AudioStreamPlayback() : base(20)
        {
        }

        /// <summary>
        /// Loop and cache flags are stored before LoadStream, because LoadStream reads the cache
        /// flag.
        /// </summary>
        protected AudioStreamPlayback(Stream stream, bool repeat, bool cacheStream, uint packetizationTime) : base(packetizationTime)
        {
            loop = repeat;
            cached = cacheStream;

            LoadStream(stream);
        }

        /// <summary>
        /// SetPlaybackWaveStream sizes the buffer and rewinds the reader before caching. When
        /// caching is on, the reader is copied into a MemoryStream and closed, and the copy
        /// replaces Stream.
        /// </summary>
        public void LoadStream(Stream stream)
        {
            var tempReader = LoadReader(stream);
            if (tempReader == null)
            {
                throw new Exception("Stream reader is not loaded.");
            }
            this.OutputFormat = WaveFormatEx.AsVoIPMediaFormat(tempReader.Format, 20);

            SetPlaybackWaveStream(tempReader);

            //If caching is disabled, the stream will be read in frame at a time.
            if (!cached)
            {
                this.Stream = tempReader;
            }
            else
            {
                var memStream = new MemoryStream();
                StreamExtension.CopyTo(tempReader, memStream);
                tempReader.Close();
                this.Stream = memStream;
            }

            //Set the position of the stream to the beginning
            this.Stream.Position = 0;
        }

        /// <summary>
        /// Returns without sending while stopped, or while there is no stream or it cannot be read.
        /// </summary>
        protected override void TimerTick(uint timeStamp)
        {
            lock (Sync)
            {
                if (!IsStreaming)
                {
                    return;
                }
                if (Stream == null)
                {
                    return;
                }
                if (!Stream.CanRead)
                {
                    return;

                }

                GetAudioData();

                ((AbstractMediaSender<AudioData, AudioFormat>)this).SendMediaData(new AudioData(MediaFormat, buffer, timeStamp));
            }
        }

        /// <summary>
        /// At end of stream, playback stops unless looping, in which case it rewinds to 0. The last
        /// partial frame is read up to the remaining length, and the rest of the buffer is padded.
        /// </summary>
        protected void GetAudioData()
        {

            if (Position >= Stream.Length)
            {
                if (!loop)
                {
                    Stop();
                    return;
                }
                else
                {
                    Stream.Position = 0;
                }
            }

            // For example, with 320-byte packets and 100 bytes left, only 100 bytes are read and
            // the other 220 are filled with the padding value.
            int maxLength = bufferSize;
            if (Position + bufferSize > Stream.Length)
            {
                maxLength = (int)(Stream.Length - Position);
            }

            int actual;
            if ((actual = Stream.Read(buffer, 0, maxLength)) <= 0)
            {
                if (!loop)
                {
                    Stop();
                    return;
                }
                Stream.Position = 0;
            }

            if (maxLength != bufferSize)
            {
                const int FORMAT_BITRATE_ULAW_ALAW = 0xFF;
                for (int i = maxLength; i < bufferSize; i++)
                {
                    buffer[i] = FORMAT_BITRATE_ULAW_ALAW;
                }
            }
            //Convertion is needed, since the wav files are saved by default in signed format, while the VoIP standard is unsigned
            if (MediaFormat.BitRate == 8)
            {
                buffer = Converters.ConvertSignedUnsigned(buffer);
            }
        }

        /// <summary>
        /// Derives the buffer size from the reader's own format and the current Interval, then
        /// rewinds the reader.
        /// </summary>
        protected void SetPlaybackWaveStream(WaveFileStream reader)
        {
            MediaFormat = WaveFormatEx.AsVoIPMediaFormat(reader.Format, (int)Interval);

            bufferSize = (int)Interval * reader.Format.SampleRate * (reader.Format.BitsPerSample / 8) * reader.Format.Channels / 1000;
            buffer = new byte[bufferSize];

            Stream = reader;
            Stream.Position = 0;
        }
    }
}
