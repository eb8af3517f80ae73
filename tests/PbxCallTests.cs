using System;
using System.Collections.Concurrent;
using System.Threading;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The PBX's call jobs of 001 VoIP on 127.0.0.1: calls between registered extensions routed by
    /// the call manager with the host's dialplan, refused calls, transfers, hold and forward.
    /// </summary>
    public class PbxCallTests
    {
        /// <summary>
        /// A dialplan of the host: "9" reaches extension 1001, every other number itself; the
        /// session mode is the one the test picks.
        /// </summary>
        internal class Dialplan : IDialplanProvider
        {
            readonly SessionMode _mode;

            public Dialplan(SessionMode mode)
            {
                _mode = mode;
            }

            public string Name { get { return "test"; } }

            public IDialplanResult GetDestination(RouteInfo routeInfo)
            {
                if (routeInfo.State != RoutingState.Calling)
                    return null;
                return new Destination(routeInfo.DialInfo.Dialed == "9" ? "1001" : routeInfo.DialInfo.Dialed);
            }

            public SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode)
            {
                return _mode;
            }
        }

        /// <summary>
        /// The loopback PBX on port (transports port+1..port+24) and a softphone (port+26..port+49)
        /// behind the tamper check on real UDP, with the lines 1000.. registered to it; port+25
        /// is left to a small SIP phone. Incoming calls are queued.
        /// </summary>
        internal sealed class Phones : IDisposable
        {
            public readonly PbxTests.LoopbackPbx Pbx;
            public readonly ICallManager CallManager;
            public readonly ISoftPhone Softphone;
            public readonly IPhoneLine[] Lines;
            public readonly BlockingCollection<IPhoneCall> Incoming = new BlockingCollection<IPhoneCall>();
            public readonly BlockingCollection<ISession> Sessions = new BlockingCollection<ISession>();

            public Phones(int port, int lines)
            {
                Pbx = StartPbx(port, 24);
                CallManager = Pbx.DependencyGraph.Resolve<ICallManager>();
                CallManager.SessionCreated += (s, e) => Sessions.Add(e.Item);
                var container = new SoftphoneDependencyGraph().CreateDependencyContainer(port + 26, port + 49, "test", "test", AuthenticationScheme.DigestMD5);
                SipTests.UseRealUdp(container, port + 26, port + 49);
                Softphone = new ProtectedSoftPhone(new NewSoftphone(container), container.Resolve<PhoneLineContainer>());
                Softphone.IncomingCall += (s, e) => Incoming.Add(e.Item);
                var registered = new CountdownEvent(lines);
                Lines = new IPhoneLine[lines];
                for (int i = 0; i < lines; i++)
                {
                    var account = new SIPAccount(true, "User", "100" + i, "100" + i, "secret", "127.0.0.1", port);
                    Lines[i] = Softphone.CreatePhoneLine(new PhoneLineConfiguration(account) { LocalAddress = "127.0.0.1" });
                    Lines[i].RegistrationStateChanged += (s, e) => { if (e.State == RegState.RegistrationSucceeded) registered.Signal(); };
                    Softphone.RegisterPhoneLine(Lines[i]);
                }
                Assert.True(registered.Wait(5000));
            }

            /// <summary>
            /// The next session the call manager creates, within 5 s.
            /// </summary>
            public CallSession NextSession()
            {
                Assert.True(Sessions.TryTake(out ISession session, 5000));
                return (CallSession)session;
            }

            /// <summary>
            /// The next call that reaches a line, within 5 s.
            /// </summary>
            public IPhoneCall NextIncoming()
            {
                Assert.True(Incoming.TryTake(out IPhoneCall call, 5000));
                return call;
            }

            /// <summary>
            /// Calls the number from the line, answers it on the line it reaches and waits until
            /// both ends are in call; gives the caller's and the callee's call.
            /// </summary>
            public (IPhoneCall, IPhoneCall) Call(IPhoneLine from, string number)
            {
                IPhoneCall call = Softphone.CreateCallObject(from, number);
                call.Start();
                IPhoneCall callee = NextIncoming();
                callee.Answer();
                WaitFor(call, CallState.InCall);
                WaitFor(callee, CallState.InCall);
                // Time for the caller's ACK to pass the PBX, which relays it to the callee in P2P
                // mode: a transfer started before that leaves the callee's INVITE unacknowledged.
                Thread.Sleep(200);
                return (call, callee);
            }

            public void Dispose()
            {
                Softphone.Close();
                Pbx.Stop();
            }
        }

        /// <summary>
        /// The loopback PBX on the real UDP transports of port+1..port+ports, started; without
        /// softphones the tests leave port+16..port+19 to their small SIP phones.
        /// </summary>
        internal static PbxTests.LoopbackPbx StartPbx(int port, int ports = 15)
        {
            var pbx = new PbxTests.LoopbackPbx(port);
            SipTests.UseRealUdp(pbx.DependencyGraph, port + 1, port + ports);
            pbx.Start();
            return pbx;
        }

        /// <summary>
        /// Waits up to 5 s until the session is in the state.
        /// </summary>
        internal static void WaitFor(ISession session, SessionState state)
        {
            var reached = new ManualResetEventSlim();
            EventHandler<SessionStateChangeEventArgs> handler = (s, e) => { if (e.SessionState == state) reached.Set(); };
            session.SessionStateChanged += handler;
            if (session.SessionState == state)
                reached.Set();
            bool ok = reached.Wait(5000);
            session.SessionStateChanged -= handler;
            Assert.True(ok, "session is " + session.SessionState + ", not " + state);
        }

        /// <summary>
        /// Waits up to 5 s until the call is in the state.
        /// </summary>
        internal static void WaitFor(IOzBaseCall call, CallState state)
        {
            var reached = new ManualResetEventSlim();
            EventHandler<CallStateChangedArgs> handler = (s, e) => { if (e.State == state) reached.Set(); };
            call.CallStateChanged += handler;
            if (call.CallState == state)
                reached.Set();
            bool ok = reached.Wait(5000);
            call.CallStateChanged -= handler;
            Assert.True(ok, call.CallID + " is " + call.CallState + ", not " + state);
        }

        [Theory]
        [InlineData(SessionMode.ForceP2P, 22500)]
        [InlineData(SessionMode.PreferP2P, 22550)]
        public void DialplanRoutesACallBetweenExtensions(SessionMode mode, int port)
        {
            using (var phones = new Phones(port, 2))
            {
                phones.CallManager.DialplanProvider = new Dialplan(mode);
                var (call, callee) = phones.Call(phones.Lines[0], "9");
                Assert.Equal("1001", callee.PhoneLine.SIPAccount.UserName);
                CallSession session = phones.NextSession();
                Assert.Equal(SessionState.InCall, session.SessionState);
                // ForceP2P (the manager's default) relays the media through the PBX; PreferP2P
                // leaves it between the phones.
                Assert.Equal(mode == SessionMode.ForceP2P, session.RelaySession != null);

                call.HangUp();
                WaitFor(callee, CallState.Completed);
            }
        }

        [Fact]
        public void SecondCallToAnExtensionIsRouted()
        {
            using (var phones = new Phones(22500, 2))
            {
                for (int i = 0; i < 2; i++)
                {
                    var (call, callee) = phones.Call(phones.Lines[0], "1001");
                    call.HangUp();
                    WaitFor(callee, CallState.Completed);
                }
            }
        }

        [Fact]
        public void CallToAnUnknownNumberIsRefused()
        {
            var pbx = StartPbx(22600);
            try
            {
                using (var peer = new SipPeer(22600, "1000", 22616))
                {
                    string answer = peer.Request("INVITE", "4444", "Content-Type: application/sdp\r\n", SipPeer.Sdp(peer.Port + 2), "secret");
                    Assert.StartsWith("SIP/2.0 404", answer);
                }
            }
            finally
            {
                pbx.Stop();
            }
        }

        [Theory]
        [InlineData(SessionMode.ForceP2P)]
        [InlineData(SessionMode.PreferP2P)]
        public void PbxHoldsAndTakesBackACall(SessionMode mode)
        {
            using (var phones = new Phones(22650, 2))
            {
                phones.CallManager.SessionMode = mode;
                var (call, callee) = phones.Call(phones.Lines[0], "1001");
                CallSession session = phones.NextSession();

                Assert.True(session.Hold());
                WaitFor(session, SessionState.OnHold);
                WaitFor(call, CallState.RemoteHeld);
                WaitFor(callee, CallState.RemoteHeld);

                Assert.True(session.Unhold());
                WaitFor(session, SessionState.InCall);
                WaitFor(call, CallState.InCall);
                WaitFor(callee, CallState.InCall);
            }
        }

        [Theory]
        [InlineData(SessionMode.ForceP2P)]
        [InlineData(SessionMode.PreferP2P)]
        public void PbxBlindTransfersACall(SessionMode mode)
        {
            using (var phones = new Phones(22700, 3))
            {
                phones.CallManager.SessionMode = mode;
                var (call, callee) = phones.Call(phones.Lines[0], "1001");
                CallSession session = phones.NextSession();

                // 1000 (the caller) hands 1001 over to 1002.
                Assert.True(session.BlindTransfer(CallParty.Caller, "1002"));
                IPhoneCall target = phones.NextIncoming();
                Assert.Equal("1002", target.PhoneLine.SIPAccount.UserName);
                target.Answer();
                AssertJoined(phones.NextSession(), "1001", "1002");
                WaitFor(call, CallState.Completed);
                WaitFor(session, SessionState.TransferCompleted);
                Assert.Equal(CallState.InCall, callee.CallState);
            }
        }

        [Fact]
        public void BlindTransferToAnUnknownNumberKeepsTheCall()
        {
            using (var phones = new Phones(22800, 2))
            {
                var (call, callee) = phones.Call(phones.Lines[0], "1001");
                CallSession session = phones.NextSession();

                Assert.True(session.BlindTransfer(CallParty.Caller, "4444"));
                WaitFor(session, SessionState.TransferFailed);
                Assert.Equal(CallState.InCall, call.CallState);
                Assert.Equal(CallState.InCall, callee.CallState);
            }
        }

        /// <summary>
        /// The session joins the two extensions in a call.
        /// </summary>
        static void AssertJoined(CallSession session, string caller, string callee)
        {
            WaitFor(session, SessionState.InCall);
            Assert.Equal(caller, session.Caller.Owner.ExtensionID);
            Assert.Equal(callee, session.Callee.Owner.ExtensionID);
        }

        [Fact]
        public void PhoneBlindTransfersThroughThePbx()
        {
            using (var phones = new Phones(22650, 3))
            {
                var (call, callee) = phones.Call(phones.Lines[0], "1001");
                phones.NextSession();

                // 1000 sends a REFER: the PBX puts 1001 through to 1002.
                call.BlindTransfer("1002");
                IPhoneCall target = phones.NextIncoming();
                target.Answer();
                AssertJoined(phones.NextSession(), "1001", "1002");
                WaitFor(call, CallState.Completed);
                Assert.Equal(CallState.InCall, callee.CallState);
            }
        }

        [Theory]
        [InlineData(SessionMode.ForceP2P)]
        [InlineData(SessionMode.PreferP2P)]
        public void PbxJoinsTwoCallsInAnAttendedTransfer(SessionMode mode)
        {
            using (var phones = new Phones(22750, 3))
            {
                phones.CallManager.SessionMode = mode;
                var (first, firstCallee) = phones.Call(phones.Lines[0], "1001");
                CallSession firstSession = phones.NextSession();
                var (second, secondCallee) = phones.Call(phones.Lines[0], "1002");
                CallSession secondSession = phones.NextSession();

                // 1000 leaves; 1001 and 1002 talk.
                Assert.True(firstSession.AttendedTransfer(secondSession.SessionID));
                AssertJoined(phones.NextSession(), "1001", "1002");
                WaitFor(first, CallState.Completed);
                WaitFor(second, CallState.Completed);
                Assert.Equal(CallState.InCall, firstCallee.CallState);
                Assert.Equal(CallState.InCall, secondCallee.CallState);
            }
        }

        [Fact]
        public void PhoneAttendedTransfersThroughThePbx()
        {
            using (var phones = new Phones(22750, 3))
            {
                var (first, firstCallee) = phones.Call(phones.Lines[0], "1001");
                phones.NextSession();
                var (second, secondCallee) = phones.Call(phones.Lines[0], "1002");
                phones.NextSession();

                // 1000 sends a REFER with Replaces: the PBX joins 1001 and 1002.
                first.AttendedTransfer(second);
                AssertJoined(phones.NextSession(), "1001", "1002");
                WaitFor(first, CallState.Completed);
                WaitFor(second, CallState.Completed);
                Assert.Equal(CallState.InCall, firstCallee.CallState);
                Assert.Equal(CallState.InCall, secondCallee.CallState);
            }
        }

        [Fact]
        public void PbxForwardsARingingCall()
        {
            using (var phones = new Phones(22800, 3))
            {
                IPhoneCall call = phones.Softphone.CreateCallObject(phones.Lines[0], "1001");
                call.Start();
                IPhoneCall ringing = phones.NextIncoming();
                CallSession session = phones.NextSession();

                Assert.True(session.Forward("1002"));
                IPhoneCall target = phones.NextIncoming();
                Assert.Equal("1002", target.PhoneLine.SIPAccount.UserName);
                target.Answer();
                WaitFor(call, CallState.InCall);
                WaitFor(ringing, CallState.Cancelled);
            }
        }
    }
}
