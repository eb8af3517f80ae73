// Stand-in for the Android API: Android.Media.AudioRecord. The phone's microphone hears the WAV file
// named by DeviceHost.Microphone from the start of each recording (its samples as they are, taken to
// be in the recording's format), then silence; with no file, or muted (AudioManager.MicrophoneMute),
// it hears silence. A read takes as long as the sound it gives.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.Runtime;

namespace Android.Media
{
    public class AudioRecord : Java.Lang.Object
    {
        readonly int _bytesPerSecond;
        byte[] _sound;
        int _position;
        long _bytesRead;
        Stopwatch _clock;

        AudioRecord(AudioFormat format)
        {
            _bytesPerSecond = format.SampleRate * format.ChannelCount * 2;
        }

        /// <summary>
        /// 20 ms of 16-bit mono sound.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
        {
            return sampleRateInHz / 50 * 2;
        }

        /// <summary>
        /// A microphone file that is not a WAV file throws, as a broken microphone would.
        /// </summary>
        public void StartRecording()
        {
            _sound = DeviceHost.Microphone == null ? new byte[0] : readWave(DeviceHost.Microphone);
            _position = 0;
            _bytesRead = 0;
            _clock = Stopwatch.StartNew();
        }

        /// <summary>
        /// Blocks until the microphone has heard sizeInBytes bytes of sound, and gives them.
        /// </summary>
        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            _bytesRead += sizeInBytes;
            var wait = TimeSpan.FromSeconds((double)_bytesRead / _bytesPerSecond) - _clock.Elapsed;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);

            int count = Math.Min(sizeInBytes, _sound.Length - _position);
            Array.Copy(_sound, _position, audioData, offsetInBytes, count);
            Array.Clear(audioData, offsetInBytes + count, sizeInBytes - count);
            _position += count;

            if (new AudioManager().MicrophoneMute)
                Array.Clear(audioData, offsetInBytes, sizeInBytes);
            return sizeInBytes;
        }

        public void Stop()
        {
            _clock.Stop();
        }

        /// <summary>
        /// The phone's microphone holds nothing to free.
        /// </summary>
        public void Release()
        {
        }

        /// <summary>
        /// The bytes of the WAV file's data chunk.
        /// </summary>
        static byte[] readWave(string file)
        {
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                if (chunkId(reader) != "RIFF" || reader.ReadInt32() < 4 || chunkId(reader) != "WAVE")
                    throw new InvalidDataException(file + " is not a WAV file");
                while (true)
                {
                    string id = chunkId(reader);
                    int size = reader.ReadInt32();
                    if (id == "data")
                        return reader.ReadBytes(size);
                    reader.BaseStream.Seek(size + (size & 1), SeekOrigin.Current);
                }
            }
        }

        static string chunkId(BinaryReader reader)
        {
            return System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        /// <summary>
        /// Only the format counts: the phone has one microphone, which every source hears.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            AudioFormat _format;

            public Builder SetAudioFormat(AudioFormat format)
            {
                _format = format;
                return this;
            }

            public Builder SetAudioSource(AudioSource source)
            {
                return this;
            }

            public Builder SetPrivacySensitive(bool privacySensitive)
            {
                return this;
            }

            public Builder SetBufferSizeInBytes(int bufferSizeInBytes)
            {
                return this;
            }

            public AudioRecord Build()
            {
                return new AudioRecord(_format);
            }
        }
    }
}
