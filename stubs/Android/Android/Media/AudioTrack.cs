// Stand-in for the Android API: Android.Media.AudioTrack. The phone's speaker is the WAV file
// speaker.wav in the device's data folder: each track begins it afresh and adds what it is given to
// play, at once; its header always counts the sound written so far.
using System.IO;
using Android.Runtime;

namespace Android.Media
{
    public class AudioTrack : Java.Lang.Object
    {
        readonly BinaryWriter _output;

        AudioTrack(AudioFormat format)
        {
            Directory.CreateDirectory(DeviceHost.DataDir);
            _output = new BinaryWriter(new FileStream(Path.Combine(DeviceHost.DataDir, "speaker.wav"), FileMode.Create, FileAccess.Write, FileShare.Read));

            int blockAlign = format.ChannelCount * 2;
            _output.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            _output.Write(36);
            _output.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            _output.Write(16);
            _output.Write((short)1);
            _output.Write((short)format.ChannelCount);
            _output.Write(format.SampleRate);
            _output.Write(format.SampleRate * blockAlign);
            _output.Write((short)blockAlign);
            _output.Write((short)16);
            _output.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            _output.Write(0);
            _output.Flush();
        }

        /// <summary>
        /// 20 ms of 16-bit sound.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat)
        {
            return sampleRateInHz / 50 * (channelConfig == ChannelOut.Stereo ? 4 : 2);
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            lock (_output)
            {
                _output.Write(audioData, offsetInBytes, sizeInBytes);
                int length = (int)_output.BaseStream.Position;
                _output.Seek(4, SeekOrigin.Begin);
                _output.Write(length - 8);
                _output.Seek(40, SeekOrigin.Begin);
                _output.Write(length - 44);
                _output.Seek(length, SeekOrigin.Begin);
                _output.Flush();
            }
            return sizeInBytes;
        }

        /// <summary>
        /// Closes the speaker's file.
        /// </summary>
        public void Release()
        {
            lock (_output)
                _output.Dispose();
        }

        /// <summary>
        /// Only the format counts: the phone has one speaker, which plays every sound alike.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            AudioFormat _format;

            public Builder SetAudioAttributes(AudioAttributes attributes)
            {
                return this;
            }

            public Builder SetAudioFormat(AudioFormat format)
            {
                _format = format;
                return this;
            }

            public Builder SetBufferSizeInBytes(int bufferSizeInBytes)
            {
                return this;
            }

            public Builder SetTransferMode(AudioTrackMode mode)
            {
                return this;
            }

            public Builder SetPerformanceMode(AudioTrackPerformanceMode performanceMode)
            {
                return this;
            }

            public AudioTrack Build()
            {
                return new AudioTrack(_format);
            }
        }
    }
}
