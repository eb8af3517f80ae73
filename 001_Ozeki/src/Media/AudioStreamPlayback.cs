using System;
using System.IO;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Provides rudeemtary functionality to stream an audio file.
    /// </summary>
    public abstract class AudioStreamPlayback : TimerBasedMediaStreamHandler
    {
        /// <summary>
        /// Only derived classes can change Loop after construction.
        /// </summary>
        private bool loop;
        private readonly bool cached;

        protected AudioFormat MediaFormat { get; set; }

        private int bufferSize;
        protected byte[] buffer;

        /// <summary>
        /// Raised with each frame after it is sent.
        /// </summary>
        public event EventHandler<AudioData> MediaDataSent;

        /// <summary>
        /// Gets or sets if player has to be repeated.
        /// </summary>
        public bool Loop { get { return loop; } protected set { loop = value; } }

        /// <summary>
        /// Gets or sets if player has to be cached.
        /// </summary>
        public bool Cached { get { return cached; } }

        /// <summary>
        /// Forces derived classes to have the same method signature for loading specific audio type.
        /// The provided Stream will be loaded into a subclass of WaveFileStream.
        /// </summary>
        /// <param name="stream">Stream which will be loaded as part of the initalization.</param>
        protected abstract WaveFileStream LoadReader(Stream stream);


        /// <summary>
        /// Bytes in one Interval of audio, with Interval in milliseconds. For 20 ms, 8000 Hz,
        /// 16-bit mono: 20 * 8000 * 2 * 1 / 1000 = 320 bytes.
        /// </summary>
        protected AudioStreamPlayback(WaveFormat format, uint packetizationTime)
            : base(packetizationTime)
        {
            bufferSize = (int)(Interval * format.SampleRate * (format.BitsPerSample / 8) * format.Channels) / 1000;
            buffer = new byte[bufferSize];
            MediaFormat = WaveFormatEx.AsVoIPMediaFormat(format, (int)packetizationTime);
        }

        protected AudioStreamPlayback(string audioFilePath)
            : this(audioFilePath, false, false)
        {
        }

        protected AudioStreamPlayback(string audioFilePath, bool repeat, bool cacheStream)
            : this(File.OpenRead(audioFilePath), repeat, cacheStream)
        {

        }

        protected AudioStreamPlayback(string audioFilePath, bool repeat, bool cacheStream, uint packetizationTime)
            : this(File.OpenRead(audioFilePath), repeat, cacheStream, packetizationTime)
        {
        }

        protected AudioStreamPlayback(Stream stream)
            : this(stream, false, false)
        {
        }

        protected AudioStreamPlayback(Stream stream, bool repeat, bool cacheStream)
            : this(stream, repeat, cacheStream, 20)
        {

        }

        protected AudioStreamPlayback()
            : base(20)
        {
        }

        /// <summary>
        /// LoadStream calls the abstract LoadReader, so derived overrides run before the derived
        /// constructor body.
        /// </summary>
        protected AudioStreamPlayback(Stream stream, bool repeat, bool cacheStream, uint packetizationTime)
            : base(packetizationTime)
        {
            loop = repeat;
            cached = cacheStream;
            LoadStream(stream);
        }

        /// <summary>
        /// Loads a Stream as part of the transaction process.
        /// </summary>
        /// <param name="stream">Stream which will be loaded.</param>
        public void LoadStream(Stream stream)
        {
            WaveFileStream reader = LoadReader(stream);
            if (reader == null)
                throw new Exception("Stream reader is not loaded.");
            OutputFormat = WaveFormatEx.AsVoIPMediaFormat(reader.Format, 20);
            SetPlaybackWaveStream(reader);
            // When cached, the whole reader is copied into memory and the file is closed.
            // Otherwise playback reads straight from the reader.
            if (!cached)
                Stream = reader;    // if we don't want to cache, let's set the loaded stream as the one to read from
            else
            {
                MemoryStream stream2 = new MemoryStream();
                StreamExtension.CopyTo(reader, stream2);
                reader.Close(); // Close and dispose the file, "we put it in memory till close"
                Stream = stream2; // set memory stream as the one to read from
            }
            Stream.Position = 0;
        }

        /// <summary>
        /// Sends at most one buffer per tick, stamped with the tick's timestamp. Nothing is sent
        /// while paused, stopped or without a readable stream.
        /// </summary>
        protected override void TimerTick(uint timeStamp)
        {
            lock (Sync)
            {
                if (!IsStreaming)
                    return;

                if (Stream == null)
                    return;

                if (!Stream.CanRead)
                    return;

                GetAudioData();
                // At the end of the data GetAudioData stops; the last buffer is not sent again.
                if (!IsStreaming)
                    return;

                AudioData audioData = new AudioData(MediaFormat, buffer, timeStamp);
                SendMediaData(audioData);
                var handler = MediaDataSent;
                if (handler != null)
                    handler(this, audioData);
            }
        }

        protected void GetAudioData()
        {
            // At the end of the data: without Loop playback stops, with Loop it rewinds to the
            // start.
            if (Position >= Stream.Length)
            {
                if (!loop)
                {
                    Stop();
                    return;
                }
                else
                    Stream.Position = 0;
            }

            int count = bufferSize;
            // A short final read is limited to what is left. For Length 1000, Position 960 and
            // bufferSize 320, count is 40.
            if (Position + bufferSize > Stream.Length)
                count = (int)Stream.Length - Position;
            int readLength = Stream.Read(buffer, 0, count);

            if (readLength <= 0)
            {
                if (!loop)
                {
                    Stop();
                    return;
                }
                else
                    Stream.Position = 0;

            }

            // The rest of a short buffer is filled with 0xFF so every packet keeps the full size.
            // In the example above, bytes 40 to 319.
            if (count != bufferSize)
            {
                for (int i = count; i < bufferSize; i++)
                    buffer[i] = 0xFF;

            }

            // Converts 8-bit samples between signed and unsigned form and replaces the buffer.
            if (MediaFormat.BitRate == 8)
                buffer = Converters.ConvertSignedUnsigned(buffer);
        }

        /// <summary>
        /// Recomputes format and buffer size from the reader, because the file's format may differ
        /// from what the constructor assumed.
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
