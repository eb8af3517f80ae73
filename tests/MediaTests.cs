/*
 * Exercises single media pieces with tone frames from a FrequencyGenerator: they are recorded into
 * an in-memory WAV through Record, read and played back, scaled by a gain stage, analysed for
 * frequencies, passed through the G.711 codecs, and set beside DTMF tones and RFC 4733 telephone
 * events. Tone and Record are the shared helpers; each test makes its own objects and none depends
 * on another's state. Frames are 20 ms of 8 kHz 16-bit mono, which is 160 samples or 320 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The device-free jobs of 001 Media: custom audio in and out, recording, file playback, gain,
    /// tones, G.711 and DTMF.
    /// </summary>
    public class MediaTests
    {
        /// <summary>
        /// 8 kHz 16-bit mono PCM of a tone, in 20 ms frames.
        /// </summary>
        static List<byte[]> Tone(int frequency, int frames)
        {
            var generator = new FrequencyGenerator(frequency);
            return Enumerable.Range(0, frames).Select(i => generator.Generate(20).ToByteArray()).ToList();
        }

        /// <summary>
        /// Sends the frames from a GenericAudioSender through a MediaConnector into a recorder.
        /// </summary>
        static byte[] Record(List<byte[]> frames)
        {
            // The WAV is written into memory, so the test needs no file.
            var file = new MemoryStream();
            var sender = new GenericAudioSender();
            var recorder = new WaveStreamRecorder(file);
            var connector = new MediaConnector();
            connector.Connect(sender, recorder);
            recorder.Start();
            foreach (var frame in frames)
                sender.Send(new AudioData(new AudioFormat(), frame, 0));
            // The bytes are taken only after Stop and the connector's disposal, so the array
            // returned is the file the recorder finished.
            recorder.Stop();
            connector.Dispose();
            return file.ToArray();
        }

        [Fact]
        public void RecordingWritesAWaveFileThatReadsBack()
        {
            var frames = Tone(1000, 5);
            var wav = Record(frames);

            // 44 bytes of WAV header plus 5 frames of 320 bytes gives 1644.
            Assert.Equal(44 + 5 * 320, wav.Length);
            var reader = new WaveFileReader(new MemoryStream(wav));
            Assert.Equal(new WaveFormat(8000, 16, 1), reader.Format);
            var samples = new byte[reader.Length];
            // Read must return the whole data chunk in one call, and it must match the frames that
            // were sent.
            Assert.Equal(samples.Length, reader.Read(samples, 0, samples.Length));
            Assert.Equal(frames.SelectMany(f => f).ToArray(), samples);
        }

        [Fact]
        public void FilePlaybackSendsTimedFramesThroughTheConnector()
        {
            var frames = Tone(700, 10);
            // The recorded tone plays from memory, so the test checks framing and timing without
            // touching disk.
            var playback = new WaveStreamPlayback(new MemoryStream(Record(frames)));
            var receiver = new GenericAudioReceiver(new AudioFormat());
            var received = new List<AudioData>();
            var stopped = new ManualResetEventSlim();
            receiver.DataReceived += (s, e) => { lock (received) received.Add(e); };
            playback.Stopped += (s, e) => stopped.Set();
            new MediaConnector().Connect(playback, receiver);

            playback.Start();
            Assert.True(stopped.Wait(5000));
            lock (received)
            {
                // Contents are compared as one joined stream, yet every frame must still be a full
                // 320 bytes and the timestamps must grow.
                Assert.Equal(frames.SelectMany(f => f).ToArray(), received.SelectMany(d => d.Data).ToArray());
                Assert.All(received, d => Assert.Equal(320, d.Data.Length));
                Assert.True(received.Last().Timestamp > received.First().Timestamp);
            }
        }

        [Fact]
        public void WaveReaderRejectsDataThatIsNoWaveFile()
        {
            // A hundred zero bytes carry no RIFF header, and the reader must throw rather than
            // yield an empty file.
            Assert.Throws<MediaException>(() => new WaveFileReader(new MemoryStream(new byte[100])));
        }

        [Fact]
        public void GainControlScalesAndClampsTheSamples()
        {
            var sender = new GenericAudioSender();
            // -20 dB is a factor of 0.1, so 1000, -2000, 30000 become 100, -200, 3000.
            var gain = new GainControl { Decibel = -20 };
            var receiver = new GenericAudioReceiver(new AudioFormat());
            short[] received = null;
            receiver.DataReceived += (s, e) => received = e.Data.ToShortArray();
            var connector = new MediaConnector();
            connector.Connect(sender, gain);
            connector.Connect(gain, receiver);

            var samples = new short[] { 1000, -2000, 30000 };
            sender.Send(new AudioData(new AudioFormat(), samples.ToByteArray(), 0));
            Assert.Equal(new short[] { 100, -200, 3000 }, received);

            // +20 dB is a factor of 10; 30000 × 10 = 300000 is out of range and clamps to 32767.
            gain.Decibel = 20;
            sender.Send(new AudioData(new AudioFormat(), samples.ToByteArray(), 0));
            Assert.Equal(new short[] { 10000, -20000, 32767 }, received);
        }

        [Fact]
        public void GoertzelFindsTheGeneratedTone()
        {
            var frame = Tone(1000, 1)[0];
            // The magnitude must be high at the generated 1000 Hz and near zero at 1500 Hz.
            Assert.True(FrequencyAnalizator.GoertzelMag(1000, 8000, frame) > 0.1);
            Assert.True(FrequencyAnalizator.GoertzelMag(1500, 8000, frame) < 0.01);
        }

        [Fact]
        public void FrequencyReceiverReportsTheToneAtItsEnd()
        {
            var receiver = new FrequencyReceiver();
            int found = 0;
            receiver.FrequencyFound += (s, e) => found++;
            receiver.Start(1000, 0);
            foreach (var frame in Tone(1000, 3))
                receiver.ReceiveData(frame);
            // No report while the tone lasts; the silent frame after it ends the tone and gives
            // exactly one report.
            Assert.Equal(0, found);
            receiver.ReceiveData(new byte[320]);
            Assert.Equal(1, found);
        }

        [Fact]
        public void FrequencyReceiverTimesOutOnSilenceAndOnNoData()
        {
            var receiver = new FrequencyReceiver();
            int timeouts = 0;
            var second = new ManualResetEventSlim();
            receiver.FrequencyTimeOut += (s, e) =>
            {
                if (Interlocked.Increment(ref timeouts) == 2)
                    second.Set();
            };
            // Five 2000 Hz frames are 100 ms of data without 1000 Hz in it, which reaches the 100
            // ms limit, and the timeout is counted at once on the calling thread.
            receiver.Start(1000, 100);
            foreach (var frame in Tone(2000, 5))
                receiver.ReceiveData(frame);
            Assert.Equal(1, timeouts);

            // With no data at all, the second timeout comes later from another thread, hence the
            // interlocked count and the event to wait on.
            receiver.Start(1000, 100);
            Assert.True(second.Wait(5000));
            receiver.Dispose();
        }

        [Fact]
        public void G711CodecsOfTheCodecManagerRoundTrip()
        {
            var manager = new CodecFactoryManager();
            // The names must appear in this order among the enabled audio codecs.
            Assert.Equal(new[] { "PCMU", "PCMA", "telephone-event" }, manager.GetEnabledCodecs(MediaType.Audio).Select(c => c.Name));

            short[] pcm = new FrequencyGenerator(440).Generate(20, 50);
            foreach (var type in new[] { CodecPayloadType.PCMU, CodecPayloadType.PCMA })
            {
                ICodec codec = manager.GetCodec(type);
                byte[] encoded = codec.Encode(pcm.ToByteArray());
                // G.711 stores one byte per sample, so 160 samples encode to 160 bytes.
                Assert.Equal(160, encoded.Length);
                short[] decoded = codec.Decode(encoded).ToShortArray();
                // The companding is lossy, so each decoded sample need only be within 300 of the
                // original.
                Assert.All(pcm.Zip(decoded), p => Assert.InRange(Math.Abs(p.First - p.Second), 0, 300));
            }

            // Codecs are disabled by payload type number, after which PCMU drops out of the list.
            manager.DisableCodec((int)CodecPayloadType.PCMU);
            Assert.Equal(new[] { "PCMA", "telephone-event" }, manager.GetEnabledCodecs(MediaType.Audio).Select(c => c.Name));
        }

        [Fact]
        public void DtmfToneIsGeneratedAndDetectedFrameByFrame()
        {
            var generator = new DtmfGenerator(DtmfNamedEvents.DtmfHashMark);
            for (int i = 0; i < 3; i++)
            {
                // Three consecutive 20 ms frames from one generator must each be recognised on its
                // own as the hash mark.
                Assert.True(DtmfGenerator.Detect(generator.Generate(20, 20), out DtmfNamedEvents? detected, 8000));
                Assert.Equal(DtmfNamedEvents.DtmfHashMark, detected);
            }

            // Silence and a plain 1000 Hz tone must both fail, leaving the out value null.
            Assert.False(DtmfGenerator.Detect(new byte[320], out DtmfNamedEvents? none, 8000));
            Assert.False(DtmfGenerator.Detect(Tone(1000, 1)[0], out none, 8000));
            Assert.Null(none);
        }

        [Fact]
        public void TelephoneEventsAreEncodedAndReceivedAsRfc4733()
        {
            // Under RFC 4733: event 5, then 0x8A for the end bit with volume 10, then the duration
            // 480 as 0x01E0.
            Assert.Equal(new byte[] { 0x05, 0x8A, 0x01, 0xE0 }, new InternalDtmfSignal(5, true, 10, 480).Encode());

            var receiver = new RTPEventReceiver();
            var started = new List<int>();
            var ended = new List<DtmfSignal>();
            receiver.DtmfSignalStarted += (s, e) => started.Add(e.Item);
            receiver.DtmfSignalEnded += (s, e) => ended.Add(e.Item);
            // Two progress packets, then three copies of the end packet, as RFC 4733 repeats it.
            receiver.DTMFDataReceived(new InternalDtmfSignal(11, false, 10, 160).Encode());
            receiver.DTMFDataReceived(new InternalDtmfSignal(11, false, 10, 320).Encode());
            for (int i = 0; i < 3; i++)
                receiver.DTMFDataReceived(new InternalDtmfSignal(11, true, 10, 480).Encode());

            // The repeated end packets must give one start and one end, and 480 samples at 8 kHz
            // is a 60 ms duration.
            Assert.Equal(new[] { 11 }, started);
            Assert.Equal(11, ended.Single().Signal);
            Assert.Equal(60, ended.Single().Duration);
        }
    }
}
