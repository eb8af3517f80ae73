/*
 * Tests a three-way audio conference on the loopback PBX. A host extension answers each call to
 * "conf" into a ConferenceRoom, and three softphone lines call it. Two lines then send sine tones
 * through Speaker. Ear collects the decoded audio of two lines, and Level measures one frequency
 * in the last second with a Goertzel filter. The test expects the third line to hear both tones
 * and the first line to hear only the other speaker's tone.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ozeki.Media;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An audio conference on the PBX on 127.0.0.1: a virtual extension takes the calls into a
    /// conference room, which mixes each party's voice for the others.
    /// </summary>
    [Collection("Audio")]
    public class PbxConferenceTests
    {
        /// <summary>
        /// Read as 8000 samples a second, one channel, 16 bits and 20 ms frames, this matches
        /// Speaker's 160 samples (320 bytes) every 20 ms and Ear's two-byte decoding.
        /// </summary>
        static readonly AudioFormat Pcm = new AudioFormat(8000, 1, 16, 20);

        /// <summary>
        /// The extension "conf" of the host: every call to it is answered into the room.
        /// </summary>
        class ConferenceExtension : IExtension
        {
            public readonly ConferenceRoom Room = new ConferenceRoom();

            public string ExtensionID { get { return "conf"; } }

            public string Type { get { return "Conference"; } }

            public void OnCalled(IPBXCall call, IncomingCallParams callParams)
            {
                // The call joins the room before it is answered, so when the caller reaches InCall
                // the room already counts it; the test's check of three participants relies on
                // that.
                Room.AddToConference(call);
                call.Answer();
            }

            public void OnMessageReceived(Message message)
            {
            }
        }

        /// <summary>
        /// Sends a tone of the frequency into the call until disposed.
        /// </summary>
        sealed class Speaker : IDisposable
        {
            readonly MediaConnector _connector = new MediaConnector();
            readonly PhoneCallAudioSender _sender = new PhoneCallAudioSender();
            readonly GenericAudioSender _source = new GenericAudioSender();
            readonly Timer _timer;
            /// <summary>
            /// Counts timer ticks; Interlocked is used because System.Threading.Timer callbacks run
            /// on pool threads and can overlap.
            /// </summary>
            int _frame;

            public Speaker(IPhoneCall call, double frequency)
            {
                _sender.AttachToCall(call);
                _connector.Connect(_source, _sender);
                // Due time 0 and period 20 fire the first tick at once; Increment returns the new
                // value, so the first frame is 1.
                _timer = new Timer(_ =>
                {
                    int frame = Interlocked.Increment(ref _frame);
                    var pcm = new byte[320];
                    for (int i = 0; i < 160; i++)
                    {
                        // The sample index frame*160+i keeps the sine continuous across frames.
                        // For example, at 500 Hz, frame 1, i 0: index 160, angle 2π·500·160/8000 =
                        // 20π, so the sample is 0. The amplitude of 6000 stays well inside the
                        // short range.
                        short sample = (short)(6000 * Math.Sin(2 * Math.PI * frequency * (frame * 160 + i) / 8000.0));
                        // Little-endian, with the low byte first: 6000 (0x1770) becomes 0x70,
                        // 0x17.
                        pcm[2 * i] = (byte)sample;
                        pcm[2 * i + 1] = (byte)(sample >> 8);
                    }
                    // The timestamp counts samples, so frame n starts at n*160.
                    _source.Send(new AudioData(Pcm, pcm, (uint)(frame * 160)));
                }, null, 0, 20);
            }

            public void Dispose()
            {
                // The timer is disposed first so no new tick sends into a disposed connector or
                // sender.
                _timer.Dispose();
                _connector.Dispose();
                _sender.Dispose();
            }
        }

        /// <summary>
        /// Keeps what the call hears.
        /// </summary>
        sealed class Ear : IDisposable
        {
            readonly MediaConnector _connector = new MediaConnector();
            readonly PhoneCallAudioReceiver _receiver = new PhoneCallAudioReceiver();
            readonly List<short> _samples = new List<short>();

            public Ear(IPhoneCall call)
            {
                var sink = new GenericAudioReceiver(Pcm);
                sink.DataReceived += (s, d) =>
                {
                    // Locked because Level copies the list from the test thread while data keeps
                    // arriving.
                    lock (_samples)
                        for (int i = 0; i + 1 < d.Data.Length; i += 2)
                            _samples.Add((short)(d.Data[i] | d.Data[i + 1] << 8));
                };
                _receiver.AttachToCall(call);
                _connector.Connect(_receiver, sink);
            }

            /// <summary>
            /// The strength of the frequency in the last second heard (Goertzel), 0 before that.
            /// </summary>
            public double Level(double frequency)
            {
                short[] samples;
                lock (_samples)
                {
                    // Less than one second heard gives 0, which keeps the test's wait loop
                    // polling.
                    if (_samples.Count < 8000)
                        return 0;
                    // The last 8000 samples are copied under the lock, so the filter runs without
                    // holding it.
                    samples = _samples.GetRange(_samples.Count - 8000, 8000).ToArray();
                }
                // Goertzel coefficient 2cos(2πf/8000); for 500 Hz it is 2cos(π/8) ≈ 1.848.
                double coeff = 2 * Math.Cos(2 * Math.PI * frequency / 8000), s1 = 0, s2 = 0;
                foreach (short x in samples)
                {
                    double s0 = x + coeff * s1 - s2;
                    s2 = s1;
                    s1 = s0;
                }
                // For a pure tone of amplitude A on the bin, the magnitude is about A·N/2, so
                // dividing by N gives about A/2. A 6000 tone heard unchanged would read about
                // 3000, far from the 500 and 100 thresholds. Both 500 Hz and 1100 Hz fit whole
                // cycles in one second.
                return Math.Sqrt(s1 * s1 + s2 * s2 - coeff * s1 * s2) / samples.Length;
            }

            public void Dispose()
            {
                _connector.Dispose();
                _receiver.Dispose();
            }
        }

        [Fact]
        public void ConferenceRoomMixesThreeParties()
        {
            using (var phones = new PbxCallTests.Phones(22950, 3))
            {
                var conference = new ConferenceExtension();
                // TryAddExtension must return true, so "conf" is a new extension ID on this PBX.
                Assert.True(phones.Pbx.DependencyGraph.Resolve<IExtensionContainer>().TryAddExtension(conference));
                var calls = new IPhoneCall[3];
                for (int i = 0; i < 3; i++)
                {
                    calls[i] = phones.Softphone.CreateCallObject(phones.Lines[i], "conf");
                    calls[i].Start();
                    // Each call must be in call before the next line dials.
                    PbxCallTests.WaitFor(calls[i], CallState.InCall);
                }
                Assert.Equal(3, conference.Room.ParticipantCount);

                // 1000 speaks at 500 Hz and 1001 at 1100 Hz: 1002 hears both, 1000 only the other.
                using (var ears0 = new Ear(calls[0]))
                using (var ears2 = new Ear(calls[2]))
                using (new Speaker(calls[0], 500))
                using (new Speaker(calls[1], 1100))
                {
                    // The last second heard carries both voices within 10 s.
                    for (int wait = 0; wait < 50 && (ears2.Level(500) < 500 || ears2.Level(1100) < 500 || ears0.Level(1100) < 500); wait++)
                        Thread.Sleep(200);
                    // These asserts measure again after the loop, which stops after 50 × 200 ms or
                    // once all three levels pass 500. The 500 Hz level at 1000 stays out of the
                    // loop condition because it must remain low.
                    Assert.True(ears2.Level(500) > 500, "1002 hears 1000: " + ears2.Level(500));
                    Assert.True(ears2.Level(1100) > 500, "1002 hears 1001: " + ears2.Level(1100));
                    Assert.True(ears0.Level(1100) > 500, "1000 hears 1001: " + ears0.Level(1100));
                    // Below 100 means the room does not send a party's own tone back to it.
                    Assert.True(ears0.Level(500) < 100, "1000 does not hear itself: " + ears0.Level(500));
                }
            }
        }
    }
}
