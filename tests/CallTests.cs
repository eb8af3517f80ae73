using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Ozeki.Media;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Calls between softphones of 001 VoIP on 127.0.0.1: each phone is a softphone on its own
    /// SIP stack (real UDP transports, behind the tamper check) with a direct IP line.
    /// </summary>
    [Collection("Audio")]
    public class CallTests
    {
        /// <summary>
        /// A softphone with a direct IP line on 127.0.0.1:port; it takes ports port..port+8 (and
        /// port+9 for the RTCP of a call on port+8).
        /// </summary>
        internal sealed class Phone : IDisposable
        {
            public readonly int Port;
            public readonly ISoftPhone SoftPhone;
            public readonly IPhoneLine Line;
            public readonly BlockingCollection<IPhoneCall> Incoming = new BlockingCollection<IPhoneCall>();

            public Phone(int port)
            {
                Port = port;
                var container = new SoftphoneDependencyGraph().CreateDependencyContainer(port, port + 8, "test", "test", AuthenticationScheme.DigestMD5);
                SipTests.UseRealUdp(container, port, port + 8);
                SoftPhone = new ProtectedSoftPhone(new NewSoftphone(container), container.Resolve<PhoneLineContainer>());
                SoftPhone.IncomingCall += (s, e) => { Watch(e.Item); Incoming.Add(e.Item); };
                Line = SoftPhone.CreateDirectIPPhoneLine(new DirectIPPhoneLineConfig("127.0.0.1", port));
                SoftPhone.RegisterPhoneLine(Line);
            }

            /// <summary>
            /// Starts a call to the other phone with the number dialed.
            /// </summary>
            public IPhoneCall Dial(Phone other, string number = "100")
            {
                IPhoneCall call = SoftPhone.CreateDirectIPCallObject(Line, new DirectIPDialParameters(number), "127.0.0.1:" + other.Port);
                Watch(call);
                call.Start();
                return call;
            }

            /// <summary>
            /// The next incoming call (within 5 s).
            /// </summary>
            public IPhoneCall Ringing()
            {
                IPhoneCall call;
                Assert.True(Incoming.TryTake(out call, 5000), "no incoming call on " + Port);
                return call;
            }

            public void Dispose()
            {
                SoftPhone.Close();
            }
        }

        static readonly ConditionalWeakTable<IPhoneCall, List<CallState>> States = new ConditionalWeakTable<IPhoneCall, List<CallState>>();

        /// <summary>
        /// Records the states the call goes through.
        /// </summary>
        internal static void Watch(IPhoneCall call)
        {
            var states = States.GetOrCreateValue(call);
            call.CallStateChanged += (s, e) => { lock (states) { states.Add(e.State); Monitor.PulseAll(states); } };
        }

        /// <summary>
        /// True when the call has gone through the state (within 5 s).
        /// </summary>
        internal static bool Reached(IPhoneCall call, CallState state)
        {
            var states = States.GetOrCreateValue(call);
            var end = DateTime.UtcNow.AddSeconds(5);
            lock (states)
            {
                while (!states.Contains(state))
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(states, left))
                        return states.Contains(state);
                }
                return true;
            }
        }

        /// <summary>
        /// True when the call is in the state (within 5 s).
        /// </summary>
        internal static bool Becomes(IPhoneCall call, CallState state)
        {
            for (int i = 0; i < 50 && call.CallState != state; i++)
                Thread.Sleep(100);
            return call.CallState == state;
        }

        /// <summary>
        /// A call from a to b that b answers; both sides in call.
        /// </summary>
        internal static Tuple<IPhoneCall, IPhoneCall> Connect(Phone a, Phone b)
        {
            IPhoneCall call = a.Dial(b);
            IPhoneCall incoming = b.Ringing();
            incoming.Answer();
            Assert.True(Reached(call, CallState.InCall));
            Assert.True(Reached(incoming, CallState.InCall));
            return Tuple.Create(call, incoming);
        }

        static readonly AudioFormat Pcm = new AudioFormat(8000, 1, 16, 20);

        /// <summary>
        /// Plays a 1 kHz tone into the call for the given time (20 ms frames).
        /// </summary>
        internal static void PlayTone(IPhoneCall call, int ms)
        {
            using (var connector = new MediaConnector())
            using (var sender = new PhoneCallAudioSender())
            {
                var source = new GenericAudioSender();
                sender.AttachToCall(call);
                connector.Connect(source, sender);
                for (int frame = 0; frame < ms / 20; frame++)
                {
                    var pcm = new byte[320];
                    for (int i = 0; i < 160; i++)
                    {
                        short sample = (short)(8000 * Math.Sin(2 * Math.PI * 1000 * (frame * 160 + i) / 8000.0));
                        pcm[2 * i] = (byte)sample;
                        pcm[2 * i + 1] = (byte)(sample >> 8);
                    }
                    source.Send(new AudioData(Pcm, pcm, (uint)(frame * 160)));
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// Counts the frames of the call's audio that carry sound (peak above 2000).
        /// </summary>
        internal sealed class Listener : IDisposable
        {
            readonly MediaConnector _connector = new MediaConnector();
            readonly PhoneCallAudioReceiver _receiver = new PhoneCallAudioReceiver();
            int _loud;

            public Listener(IPhoneCall call)
            {
                var sink = new GenericAudioReceiver(Pcm);
                sink.DataReceived += (s, d) =>
                {
                    int peak = 0;
                    for (int i = 0; i + 1 < d.Data.Length; i += 2)
                        peak = Math.Max(peak, Math.Abs((int)(short)(d.Data[i] | d.Data[i + 1] << 8)));
                    if (peak > 2000)
                        Interlocked.Increment(ref _loud);
                };
                _receiver.AttachToCall(call);
                _connector.Connect(_receiver, sink);
            }

            public int LoudFrames { get { return _loud; } }

            public void Dispose()
            {
                _receiver.Detach();
                _connector.Dispose();
            }
        }

        [Fact]
        public void CallCarriesAudioBothWaysAndHangsUp()
        {
            using (var a = new Phone(32000))
            using (var b = new Phone(32010))
            {
                var calls = Connect(a, b);
                using (var atA = new Listener(calls.Item1))
                using (var atB = new Listener(calls.Item2))
                {
                    PlayTone(calls.Item1, 400);
                    PlayTone(calls.Item2, 400);
                    Thread.Sleep(200);
                    Assert.True(atB.LoudFrames >= 10, "A to B: " + atB.LoudFrames);
                    Assert.True(atA.LoudFrames >= 10, "B to A: " + atA.LoudFrames);
                }
                calls.Item2.HangUp();
                Assert.True(Reached(calls.Item1, CallState.Completed));
                Assert.True(Reached(calls.Item2, CallState.Completed));
            }
        }

        [Fact]
        public void RejectedCallEndsBusyForTheCaller()
        {
            using (var a = new Phone(32020))
            using (var b = new Phone(32030))
            {
                IPhoneCall call = a.Dial(b);
                IPhoneCall incoming = b.Ringing();
                Assert.True(Reached(incoming, CallState.Ringing));
                incoming.Reject();
                Assert.True(Reached(call, CallState.Busy));
                Assert.True(Reached(incoming, CallState.Rejected));
            }
        }

        [Fact]
        public void StateTonePlayerPlaysForItsCallUntilDetached()
        {
            var wav = System.IO.Path.GetTempFileName();
            var tone = new GenericAudioSender();
            var writer = new WaveStreamRecorder(wav);
            new MediaConnector().Connect(tone, writer);
            writer.Start();
            tone.Send(new AudioData(Pcm, new byte[3200], 0));
            writer.Dispose();
            using (var a = new Phone(32180))
            using (var b = new Phone(32190))
            {
                IPhoneCall call = a.Dial(b);
                var tones = new Dictionary<CallState, string> { { CallState.InCall, wav }, { CallState.LocalHeld, wav } };
                var player = new PhoneCallStateWavePlayer(call, new WaveFormat(), tones, new Dictionary<CallState, string>());
                int frames = 0;
                var sink = new GenericAudioReceiver(Pcm);
                sink.DataReceived += (s, e) => Interlocked.Increment(ref frames);
                new MediaConnector().Connect(player, sink);
                b.Ringing().Answer();
                Assert.True(Reached(call, CallState.InCall));
                Thread.Sleep(200);
                Assert.True(frames > 0);

                // After Detach the player neither plays nor stands in the way of later listeners.
                player.Detach();
                Thread.Sleep(100);
                frames = 0;
                var heard = new ManualResetEventSlim();
                call.CallStateChanged += (s, e) => heard.Set();
                call.Hold();
                Assert.True(heard.Wait(5000));
                Thread.Sleep(200);
                Assert.Equal(0, frames);
                player.Dispose();
            }
            System.IO.File.Delete(wav);
        }

        [Fact]
        public void HoldStopsAudioAndUnholdBringsItBack()
        {
            using (var a = new Phone(32040))
            using (var b = new Phone(32050))
            {
                var calls = Connect(a, b);
                calls.Item1.Hold();
                Assert.True(Reached(calls.Item1, CallState.LocalHeld));
                Assert.True(Reached(calls.Item2, CallState.RemoteHeld));
                calls.Item1.Unhold();
                Assert.True(Becomes(calls.Item1, CallState.InCall));
                Assert.True(Becomes(calls.Item2, CallState.InCall));
                using (var atB = new Listener(calls.Item2))
                {
                    PlayTone(calls.Item1, 400);
                    Thread.Sleep(200);
                    Assert.True(atB.LoudFrames >= 10, "A to B: " + atB.LoudFrames);
                }
                calls.Item1.HangUp();
            }
        }

        [Theory]
        [InlineData(DtmfSignalingMode.RFC2833, 32060)]
        [InlineData(DtmfSignalingMode.SIPINFO, 32080)]
        public void DtmfReachesTheOtherSide(DtmfSignalingMode mode, int port)
        {
            using (var a = new Phone(port))
            using (var b = new Phone(port + 10))
            {
                var calls = Connect(a, b);
                var received = new BlockingCollection<DtmfInfo>();
                calls.Item2.DtmfReceived += (s, e) => received.Add(e.Item);
                Assert.True(calls.Item1.StartDTMFSignal(DtmfNamedEvents.Dtmf5, mode));
                Thread.Sleep(200);
                calls.Item1.StopDTMFSignal(DtmfNamedEvents.Dtmf5);
                DtmfInfo info;
                Assert.True(received.TryTake(out info, 5000));
                Assert.Equal(5, info.Signal.Signal);
                Assert.Equal(mode, info.SignalingMode);
                calls.Item1.HangUp();
            }
        }

        [Fact]
        public void BlindTransferConnectsTheOtherPartyToTheTarget()
        {
            using (var a = new Phone(32100))
            using (var b = new Phone(32110))
            using (var c = new Phone(32120))
            {
                var calls = Connect(a, b);
                calls.Item2.BlindTransfer("sip:300@127.0.0.1:32120");
                IPhoneCall atC = c.Ringing();
                atC.Answer();
                Assert.True(Reached(atC, CallState.InCall));
                Assert.True(Reached(calls.Item2, CallState.Completed));
                Assert.True(Becomes(calls.Item1, CallState.InCall));
                using (var atTarget = new Listener(atC))
                {
                    PlayTone(calls.Item1, 400);
                    Thread.Sleep(200);
                    Assert.True(atTarget.LoudFrames >= 10, "A to C: " + atTarget.LoudFrames);
                }
                atC.HangUp();
                Assert.True(Reached(calls.Item1, CallState.Completed));
            }
        }

        [Fact]
        public void AttendedTransferJoinsTheTwoOtherParties()
        {
            using (var a = new Phone(32130))
            using (var b = new Phone(32140))
            using (var c = new Phone(32150))
            {
                var ab = Connect(a, b);
                ab.Item1.Hold();
                Assert.True(Reached(ab.Item1, CallState.LocalHeld));
                var ac = Connect(a, c);
                ac.Item1.Hold();
                Assert.True(Reached(ac.Item1, CallState.LocalHeld));
                ab.Item1.AttendedTransfer(ac.Item1);
                Assert.True(Reached(ab.Item1, CallState.Completed));
                Assert.True(Reached(ac.Item1, CallState.Completed));
                Assert.True(Becomes(ab.Item2, CallState.InCall));
                Assert.True(Becomes(ac.Item2, CallState.InCall));
                using (var atC = new Listener(ac.Item2))
                {
                    PlayTone(ab.Item2, 400);
                    Thread.Sleep(200);
                    Assert.True(atC.LoudFrames >= 10, "B to C: " + atC.LoudFrames);
                }
                ab.Item2.HangUp();
                Assert.True(Reached(ac.Item2, CallState.Completed));
            }
        }

        [Fact]
        public void ContactIdAlarmCrossesTheCall()
        {
            using (var a = new Phone(32160))
            using (var b = new Phone(32170))
            using (var alarmSender = new ContactIdHandler())
            using (var alarmReceiver = new ContactIdHandler())
            using (var connector = new MediaConnector())
            using (var toA = new PhoneCallAudioSender())
            using (var toB = new PhoneCallAudioSender())
            using (var fromA = new PhoneCallAudioReceiver())
            using (var fromB = new PhoneCallAudioReceiver())
            {
                var calls = Connect(a, b);
                toA.AttachToCall(calls.Item1);
                fromA.AttachToCall(calls.Item1);
                toB.AttachToCall(calls.Item2);
                fromB.AttachToCall(calls.Item2);
                connector.Connect(alarmSender, toA);
                connector.Connect(fromA, alarmSender);
                connector.Connect(alarmReceiver, toB);
                connector.Connect(fromB, alarmReceiver);

                ContactIdNotificationEventArg received = null;
                var done = new CountdownEvent(2);
                alarmReceiver.ReceivedNotification += (s, e) => { received = e; done.Signal(); };
                alarmSender.ContactIdSendSuccessful += (s, e) => done.Signal();
                alarmSender.SendNotification("1234", ContactIdEventQualifier.NewEvent, "131", "01", "015");
                alarmReceiver.Start();
                alarmSender.Start();

                Assert.True(done.Wait(15000), "alarm not through");
                Assert.Equal("1234", received.AccountNumber);
                Assert.Equal("131", received.EventCode);
                Assert.Equal("01", received.PartitionNumber);
                Assert.Equal("015", received.ZoneNumber);
                calls.Item1.HangUp();
            }
        }
    }
}
