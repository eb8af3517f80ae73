using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rest of the device-free jobs of 001 Media: WAV playback into a raw recording, the tone
    /// generator and detector, RTP packets, the forwarder and the two mixers.
    /// </summary>
    public class MediaHandlerTests
    {
        static AudioData Frame(params short[] samples) => new AudioData(new AudioFormat(), samples.ToByteArray(), 0);

        [Fact]
        public void WaveFilePlaysIntoARawRecordingSampleForSample()
        {
            var generator = new FrequencyGenerator(700);
            var samples = Enumerable.Range(0, 10).SelectMany(i => generator.Generate(20).ToByteArray()).ToArray();
            var wav = Path.GetTempFileName();
            var raw = Path.GetTempFileName();
            // A longer file already there is replaced, not overwritten at its start.
            File.WriteAllBytes(raw, new byte[samples.Length * 2]);
            var sender = new GenericAudioSender();
            var writer = new WaveStreamRecorder(wav);
            new MediaConnector().Connect(sender, writer);
            writer.Start();
            sender.Send(new AudioData(new AudioFormat(), samples, 0));
            writer.Dispose();

            var playback = new WaveStreamPlayback(wav);
            var recorder = new RawRecorder(raw);
            var stopped = new ManualResetEventSlim();
            playback.Stopped += (s, e) => stopped.Set();
            new MediaConnector().Connect(playback, recorder);
            recorder.Start();
            playback.Start();
            Assert.True(stopped.Wait(5000));
            recorder.Dispose();
            playback.Dispose();

            Assert.Equal(samples, File.ReadAllBytes(raw));
            File.Delete(wav);
            File.Delete(raw);
        }

        [Fact]
        public void ToneGeneratorIsHeardByTheDetectorAndOtherTonesAreNot()
        {
            var generator = new FrequencyToneGenerator();
            var detector = new FrequencyToneDetector();
            var detected = new ManualResetEventSlim();
            var notFound = new ManualResetEventSlim();
            detector.FrequencyDetected += (s, e) => detected.Set();
            detector.FrequencyNotFound += (s, e) => notFound.Set();
            new MediaConnector().Connect(generator, detector);

            generator.Generate(1000, 200);
            detector.Detect(1000, 0);
            generator.Start();
            Assert.True(detected.Wait(5000));
            Assert.False(notFound.IsSet);

            detected.Reset();
            generator.Generate(1500, 200);
            detector.Detect(1000, 400);
            Assert.True(notFound.Wait(5000));
            Assert.False(detected.IsSet);
            generator.Stop();
            generator.Dispose();
        }

        [Fact]
        public void RtpPacketIsWrittenAndReadAsRfc3550Says()
        {
            var packet = new RTPPacket { Marker = 1, PayloadType = 8, SequenceNumber = 0x1234, Timestamp = 0x01020304, SSRCIdentifier = 0xA0B0C0D0 };
            packet.SetPayload(new byte[] { 7, 8, 9, 10 }, 3);
            Assert.Equal(new byte[] { 0x80, 0x88, 0x12, 0x34, 1, 2, 3, 4, 0xA0, 0xB0, 0xC0, 0xD0, 7, 8, 9 }, packet.Bytes);

            // One CSRC, a one-word header extension and two bytes of padding around the payload 5, 6.
            var received = RTPPacket.Decode(new byte[] { 0xB1, 0x00, 0, 1, 0, 0, 0, 160, 0, 0, 0, 9, 1, 1, 1, 1, 0xBE, 0xDE, 0, 1, 2, 2, 2, 2, 5, 6, 0, 2 });
            Assert.False(received.ErrorPacket);
            Assert.Equal(new byte[] { 5, 6 }, received.Payload);
            Assert.Equal((0, 0, (ushort)1, 160u, 9u), (received.PayloadType, (int)received.Marker, received.SequenceNumber, received.Timestamp, received.SSRCIdentifier));

            Assert.True(RTPPacket.Decode(new byte[11]).ErrorPacket);
            Assert.True(RTPPacket.Decode(new byte[] { 0x40, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 5 }).ErrorPacket);
        }

        [Fact]
        public void ForwarderPassesEachFrameToItsReceiversInOrder()
        {
            var sender = new GenericAudioSender();
            var forwarder = new AudioForwarder();
            var order = new List<(int, AudioData)>();
            var connector = new MediaConnector();
            connector.Connect(sender, forwarder);
            for (int i = 0; i < 2; i++)
            {
                int n = i;
                var receiver = new GenericAudioReceiver(new AudioFormat());
                receiver.DataReceived += (s, e) => order.Add((n, e));
                connector.Connect(forwarder, receiver);
            }

            var frame = Frame(1, 2, 3);
            sender.Send(frame);
            Assert.Equal(new[] { (0, frame), (1, frame) }, order);
        }

        /// <summary>
        /// Collects what the handler sends; the result waits until the frames so far satisfy done,
        /// or 5 s pass.
        /// </summary>
        static Func<List<short[]>> Collect(IAudioSender handler, Func<List<short[]>, bool> done)
        {
            var frames = new List<short[]>();
            var receiver = new GenericAudioReceiver(new AudioFormat());
            var enough = new ManualResetEventSlim();
            receiver.DataReceived += (s, e) =>
            {
                lock (frames)
                {
                    frames.Add(e.Data.ToShortArray());
                    if (done(frames))
                        enough.Set();
                }
            };
            new MediaConnector().Connect(handler, receiver);
            return () =>
            {
                enough.Wait(5000);
                lock (frames)
                    return frames.ToList();
            };
        }

        /// <summary>
        /// A tick may fall between the two sends, so the channels are compared without the
        /// silence around them.
        /// </summary>
        [Fact]
        public void StereoMixerInterleavesTheLeftAndRightChannels()
        {
            var mixer = new StereoMixer();
            var left = new GenericAudioSender();
            var right = new GenericAudioSender();
            var connector = new MediaConnector();
            connector.Connect(left, mixer.LeftChannel);
            connector.Connect(right, mixer.RightChannel);
            var l = Enumerable.Range(1, 160).Select(i => (short)i).ToArray();
            var r = l.Select(x => (short)-x).ToArray();
            var output = Collect(mixer, frames => frames.Sum(f => f.Count(x => x != 0)) >= 320);

            left.Send(Frame(l));
            right.Send(Frame(r));
            var mixed = output();
            mixer.Dispose();

            Assert.All(mixed, f => Assert.Equal(320, f.Length));
            Assert.Equal(l, mixed.SelectMany(f => f.Where((x, i) => i % 2 == 0)).Where(x => x != 0));
            Assert.Equal(r, mixed.SelectMany(f => f.Where((x, i) => i % 2 == 1)).Where(x => x != 0));
        }

        [Fact]
        public void AudioMixerAddsItsSendersAndClipsTheSum()
        {
            var mixer = new AudioMixerMediaHandler();
            var a = new GenericAudioSender();
            var b = new GenericAudioSender();
            var connector = new MediaConnector();
            connector.Connect(a, mixer);
            connector.Connect(b, mixer);
            var expected = new short[] { 32767, -32768, 3000 };
            var output = Collect(mixer, frames => frames.Any(f => f.SequenceEqual(expected)));

            for (int i = 0; i < 5; i++)
            {
                a.Send(Frame(20000, -20000, 1000));
                b.Send(Frame(20000, -20000, 2000));
            }
            var mixed = output();
            mixer.Dispose();
            Assert.Contains(mixed, f => f.SequenceEqual(expected));
        }
    }
}
