using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Ozeki.Media;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The phone's microphone and speaker (007) through Microphone and Speaker. They use the
    /// device's settings and data folder, which are shared, so these tests run alone, after the others.
    /// </summary>
    [Collection("Audio")]
    public class AudioTests : IDisposable
    {
        readonly string _dir = Directory.CreateTempSubdirectory("audio-").FullName;
        readonly string _dataDir = DeviceHost.DataDir;

        public AudioTests()
        {
            DeviceHost.DataDir = _dir;
        }

        public void Dispose()
        {
            Microphone.DisposeDevices();
            Speaker.DisposeDevices();
            DeviceHost.Microphone = null;
            DeviceHost.DataDir = _dataDir;
        }

        [Fact]
        public void MicrophoneSendsWhatTheDeviceHears()
        {
            MicrophoneHears(Sound(1600));

            Assert.Equal(Sound(1600), Record(Microphone.GetDefaultDevice(), 1600));
        }

        [Fact]
        public void MutedMicrophoneSendsSilence()
        {
            MicrophoneHears(Sound(1600));
            var mic = Microphone.GetDefaultDevice();
            mic.Muted = true;
            try
            {
                Assert.All(Record(mic, 1600), b => Assert.Equal(0, b));
            }
            finally
            {
                mic.Muted = false;
            }
        }

        [Fact]
        public void SpeakerPlaysReceivedAudioToTheDeviceOutput()
        {
            var speaker = Speaker.GetDefaultDevice();
            var sender = new GenericAudioSender();
            sender.ConnectReceiver(speaker);
            speaker.Start();
            sender.Send(new AudioData(speaker.MediaFormat, Sound(640).Take(320).ToArray(), 0));
            sender.Send(new AudioData(speaker.MediaFormat, Sound(640).Skip(320).ToArray(), 160));
            speaker.Dispose();
            // Audio that still arrives after the speaker is disposed is dropped.
            sender.Send(new AudioData(speaker.MediaFormat, new byte[320], 320));

            var wav = File.ReadAllBytes(Path.Combine(_dir, "speaker.wav"));
            Assert.Equal(8000, BitConverter.ToInt32(wav, 24));
            Assert.Equal(640, BitConverter.ToInt32(wav, 40));
            Assert.Equal(Sound(640), wav.Skip(44));
        }

        [Fact]
        public void SpeakerVolumeIsTheDevicesVoiceCallVolume()
        {
            var speaker = Speaker.GetDefaultDevice();
            var audio = (Android.Media.AudioManager)Application.Context.GetSystemService(Context.AudioService);
            try
            {
                // 0.5 of the 5 steps is 2.5, which rounds to step 2.
                speaker.Volume = 0.5f;
                Assert.Equal(2, audio.GetStreamVolume(Android.Media.Stream.VoiceCall));
                Assert.Equal(0.4f, speaker.Volume);
            }
            finally
            {
                speaker.Volume = 0.8f;
            }
        }

        [Fact]
        public void MicrophoneThatCannotRecordStopsAndStartsAgainLater()
        {
            File.WriteAllText(Path.Combine(_dir, "mic.wav"), "not a WAV file");
            DeviceHost.Microphone = Path.Combine(_dir, "mic.wav");
            var mic = Microphone.GetDefaultDevice();
            mic.Start();
            Assert.True(SpinWait.SpinUntil(() => mic.State == CaptureState.Stopped, 5000));

            MicrophoneHears(Sound(320));
            Assert.Equal(Sound(320), Record(mic, 320));
        }

        [Fact]
        public void SpeakerDropsAudioReceivedBeforeItStarts()
        {
            var speaker = Speaker.GetDefaultDevice();
            var sender = new GenericAudioSender();
            sender.ConnectReceiver(speaker);
            sender.Send(new AudioData(speaker.MediaFormat, Sound(320), 0));
            speaker.Start();
            sender.Send(new AudioData(speaker.MediaFormat, new byte[320], 160));
            speaker.Dispose();

            Assert.Equal(new byte[320], File.ReadAllBytes(Path.Combine(_dir, "speaker.wav")).Skip(44));
        }

        static byte[] Sound(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 1)).ToArray();
        }

        /// <summary>
        /// Gives the phone's microphone a WAV file (8000 Hz, 16-bit mono) with these samples.
        /// </summary>
        void MicrophoneHears(byte[] samples)
        {
            var file = Path.Combine(_dir, "mic.wav");
            using (var wav = new BinaryWriter(File.Create(file)))
            {
                wav.Write("RIFF"u8);
                wav.Write(36 + samples.Length);
                wav.Write("WAVEfmt "u8);
                wav.Write(16);
                wav.Write((short)1);
                wav.Write((short)1);
                wav.Write(8000);
                wav.Write(16000);
                wav.Write((short)2);
                wav.Write((short)16);
                wav.Write("data"u8);
                wav.Write(samples.Length);
                wav.Write(samples);
            }
            DeviceHost.Microphone = file;
        }

        /// <summary>
        /// Starts the microphone and gives the first bytes that it sends, then stops it.
        /// </summary>
        static byte[] Record(Microphone mic, int length)
        {
            var sent = new List<byte>();
            var done = new ManualResetEventSlim();
            var receiver = new GenericAudioReceiver(mic.MediaFormat);
            receiver.DataReceived += (s, e) =>
            {
                lock (sent)
                {
                    sent.AddRange(e.Data);
                    if (sent.Count >= length)
                        done.Set();
                }
            };
            mic.ConnectReceiver(receiver);
            mic.Start();
            Assert.True(done.Wait(5000));
            mic.Stop();
            mic.DisconnectReceiver(receiver);
            lock (sent)
                return sent.Take(length).ToArray();
        }
    }

    /// <summary>
    /// Tests whose audio must keep real time (the device's microphone and speaker, calls and
    /// conferences carrying tones) run alone, after the others.
    /// </summary>
    [CollectionDefinition("Audio", DisableParallelization = true)]
    public class AudioCollection
    {
    }
}
