using System.Linq;
using System.Threading;
using Ozeki.Common;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The PBX's own SIP clients on 127.0.0.1: a client extension that registers with a provider
    /// (another PBX), and a SIP trunk that carries a call out to a peer.
    /// </summary>
    public class PbxTrunkTests
    {
        [Fact]
        public void ClientExtensionRegistersWithTheProvider()
        {
            var pbx = PbxCallTests.StartPbx(22850);
            var provider = PbxCallTests.StartPbx(22870);
            try
            {
                var factory = pbx.DependencyGraph.Resolve<IExtensionFactory>();
                var account = new SIPAccount(true, "Trunk", "2000", "2000", "secret", "127.0.0.1", 22870);
                ISIPClientExtension client = factory.CreateSIPClientExtension("2000", new PhoneLineConfiguration(account) { LocalAddress = "127.0.0.1" });
                var registered = new ManualResetEventSlim();
                client.RegistrationStateChanged += (s, e) => { if (e.State == RegState.RegistrationSucceeded) registered.Set(); };

                Assert.True(factory.RegisterSIPClientExtension(client));
                Assert.True(registered.Wait(5000));
                Assert.Equal(new[] { "2000" }, provider.Registered);
            }
            finally
            {
                pbx.Stop();
                provider.Stop();
            }
        }

        /// <summary>
        /// Numbers that begin with 0 go out on the trunk as they were dialed.
        /// </summary>
        class TrunkDialplan : IDialplanProvider
        {
            public string Name { get { return "trunk"; } }

            public IDialplanResult GetDestination(RouteInfo routeInfo)
            {
                if (routeInfo.State != RoutingState.Calling)
                    return null;
                return new Destination(routeInfo.DialInfo.Dialed.StartsWith("0") ? "trunk" : routeInfo.DialInfo.Dialed) { DialInfo = routeInfo.DialInfo };
            }

            public SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode)
            {
                return defaultSessionMode;
            }
        }

        [Fact]
        public void CallGoesOutOnTheTrunk()
        {
            using (var peer = new SipPeer(0, "peer", 22925))
            using (var phones = new PbxCallTests.Phones(22900, 1))
            {
                var factory = phones.Pbx.DependencyGraph.Resolve<IExtensionFactory>();
                var config = new SIPExtensionConfiguration("trunk")
                {
                    LocalAddress = "127.0.0.1", LocalPort = 22924, RemoteAddress = "127.0.0.1", RemotePort = peer.Port
                };
                ISIPExtension trunk = factory.CreateSIPTrunk(config);
                Assert.True(factory.RegisterSIPTrunk(trunk));
                // A second trunk from the same port to the same peer cannot connect, so it gets no transport and is refused.
                ISIPExtension again = factory.CreateSIPTrunk(new SIPExtensionConfiguration("again")
                {
                    LocalAddress = "127.0.0.1", LocalPort = 22924, RemoteAddress = "127.0.0.1", RemotePort = peer.Port
                });
                Assert.Throws<VoIPException>(() => factory.RegisterSIPTrunk(again));
                // The host makes the trunk a destination of its dialplan.
                Assert.True(phones.Pbx.DependencyGraph.Resolve<IExtensionContainer>().TryAddExtension(trunk));
                phones.CallManager.DialplanProvider = new TrunkDialplan();

                IPhoneCall call = phones.Softphone.CreateCallObject(phones.Lines[0], "0123");
                call.Start();
                string invite = peer.Receive(m => m.StartsWith("INVITE "));
                Assert.StartsWith("INVITE sip:0123@127.0.0.1:" + peer.Port, invite);
                string busyCallId = invite.Split("\r\n").First(line => line.StartsWith("Call-ID:"));
                peer.Reply(invite, 486);
                PbxCallTests.WaitFor(call, CallState.Busy);

                // An answer that the peer sends again, as when the ACK was lost, is acknowledged again.
                // A late repeat of the busy INVITE is passed over.
                call = phones.Softphone.CreateCallObject(phones.Lines[0], "0123");
                call.Start();
                invite = peer.Receive(m => m.StartsWith("INVITE ") && !m.Contains(busyCallId));
                string callId = invite.Split("\r\n").First(line => line.StartsWith("Call-ID:"));
                string answer = "Content-Type: application/sdp\r\n";
                peer.Reply(invite, 200, answer, SipPeer.Sdp(23000));
                Assert.NotNull(peer.Receive(m => m.StartsWith("ACK ") && m.Contains(callId)));
                peer.Reply(invite, 200, answer, SipPeer.Sdp(23000));
                Assert.NotNull(peer.Receive(m => m.StartsWith("ACK ") && m.Contains(callId)));
            }
        }
    }
}
