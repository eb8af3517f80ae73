using System.Threading;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The softphone side of 001 VoIP on 127.0.0.1: two phone lines register with the loopback
    /// PBX, one calls the other through it, the call is answered and hung up.
    /// </summary>
    public class SoftphoneTests
    {
        [Fact]
        public void CallThroughThePbxIsAnsweredAndHungUp()
        {
            var pbx = PbxTests.StartPbx(31400);
            var container = new SoftphoneDependencyGraph().CreateDependencyContainer(31500, 31599, "test", "test", AuthenticationScheme.DigestMD5);
            SipTests.UseRealUdp(container, 31500, 31599);
            ISoftPhone softphone = new ProtectedSoftPhone(new NewSoftphone(container), container.Resolve<PhoneLineContainer>());
            try
            {
                var registered = new CountdownEvent(2);
                var lines = new IPhoneLine[2];
                for (int i = 0; i < 2; i++)
                {
                    var account = new SIPAccount(true, "User", "100" + i, "100" + i, "secret", "127.0.0.1", 31400);
                    lines[i] = softphone.CreatePhoneLine(new PhoneLineConfiguration(account) { LocalAddress = "127.0.0.1" });
                    lines[i].RegistrationStateChanged += (s, e) => { if (e.State == RegState.RegistrationSucceeded) registered.Signal(); };
                    softphone.RegisterPhoneLine(lines[i]);
                }
                Assert.True(registered.Wait(5000));

                var inCall = new CountdownEvent(2);
                var calleeEnded = new ManualResetEventSlim();
                softphone.IncomingCall += (s, e) =>
                {
                    e.Item.CallStateChanged += (s2, e2) =>
                    {
                        if (e2.State == CallState.InCall) inCall.Signal();
                        if (e2.State == CallState.Completed) calleeEnded.Set();
                    };
                    e.Item.Answer();
                };
                IPhoneCall call = softphone.CreateCallObject(lines[0], "1001");
                call.CallStateChanged += (s, e) => { if (e.State == CallState.InCall) inCall.Signal(); };
                call.Start();
                Assert.True(inCall.Wait(5000));

                call.HangUp();
                Assert.Equal(CallState.Completed, call.CallState);
                Assert.True(calleeEnded.Wait(5000));
            }
            finally
            {
                softphone.Close();
                pbx.Stop();
            }
        }
    }
}
