/*
 * Runs calls between softphone lines and the loopback PBX over real UDP transports installed with
 * SipTests.UseRealUdp. Each test starts a PBX, builds a softphone container whose port range does
 * not overlap the PBX port or the ranges of other test classes, registers lines, waits on events
 * for registration and call states, and closes the softphone and stops the PBX in finally. The
 * Example class is the same code as the README sample, so the first test also checks what that
 * sample prints.
 */
using System.IO;
using System.Threading;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The softphone side of 001 VoIP on 127.0.0.1: two phone lines register with the loopback
    /// PBX, one calls the other through it, the call is answered and hung up; the README's
    /// softphone example does the same.
    /// </summary>
    public class SoftphoneTests
    {
        /// <summary>
        /// The softphone of the README's library example: a line for the SIP account 1000 at the
        /// server registers, then calls the number once; it prints each state it goes through.
        /// </summary>
        internal static class Example
        {
            public static void Call(ISoftPhone softphone, string server, int port, string number, TextWriter output)
            {
                var account = new SIPAccount(true, "1000", "1000", "1000", "secret", server, port);
                IPhoneLine line = softphone.CreatePhoneLine(account);
                // Captured by the handler below, so only the first RegistrationSucceeded starts a
                // call; a later re-registration prints its state but places no second call.
                bool called = false;
                line.RegistrationStateChanged += (sender, e) =>
                {
                    output.WriteLine("Line: " + e.State);
                    if (e.State != RegState.RegistrationSucceeded || called)
                        return;
                    called = true;
                    IPhoneCall call = softphone.CreateCallObject(line, number);
                    call.CallStateChanged += (s, c) => output.WriteLine("Call: " + c.State);
                    call.Start();
                };
                softphone.RegisterPhoneLine(line);
            }
        }

        [Fact]
        public void ReadmeExampleRegistersAndCalls()
        {
            var pbx = PbxTests.StartPbx(32400);
            var container = new SoftphoneDependencyGraph().CreateDependencyContainer(32350, 32398, "test", "test", AuthenticationScheme.DigestMD5);
            SipTests.UseRealUdp(container, 32350, 32398);
            ISoftPhone softphone = new ProtectedSoftPhone(new NewSoftphone(container), container.Resolve<PhoneLineContainer>());
            try
            {
                var registered = new ManualResetEventSlim();
                IPhoneLine callee = softphone.CreatePhoneLine(new SIPAccount(true, "1001", "1001", "1001", "secret", "127.0.0.1", 32400));
                callee.RegistrationStateChanged += (s, e) => { if (e.State == RegState.RegistrationSucceeded) registered.Set(); };
                softphone.RegisterPhoneLine(callee);
                Assert.True(registered.Wait(5000));
                // Answers every incoming call; it is attached before the example starts, so the
                // call to 1001 cannot arrive without a handler.
                softphone.IncomingCall += (s, e) => e.Item.Answer();

                var output = new StringWriter();
                // Synchronized because the state events that write the output may come on other
                // threads than the test's polling loop.
                Example.Call(softphone, "127.0.0.1", 32400, "1001", TextWriter.Synchronized(output));
                // Polls every 100 ms for at most 50 rounds, about 5 s, until the call reports
                // InCall.
                for (int i = 0; i < 50 && !output.ToString().Contains("Call: InCall"); i++)
                    Thread.Sleep(100);
                string[] printed = output.ToString().Split(output.NewLine, System.StringSplitOptions.RemoveEmptyEntries);
                // Only the first three lines and the last one are fixed; any states printed
                // between Setup and InCall are not checked.
                Assert.Equal(new[] { "Line: RegistrationRequested", "Line: RegistrationSucceeded", "Call: Setup" }, printed[..3]);
                Assert.Equal("Call: InCall", printed[^1]);
            }
            finally
            {
                softphone.Close();
                pbx.Stop();
            }
        }

        [Fact]
        public void CallThroughThePbxIsAnsweredAndHungUp()
        {
            var pbx = PbxTests.StartPbx(31400);
            var container = new SoftphoneDependencyGraph().CreateDependencyContainer(31500, 31599, "test", "test", AuthenticationScheme.DigestMD5);
            SipTests.UseRealUdp(container, 31500, 31599);
            ISoftPhone softphone = new ProtectedSoftPhone(new NewSoftphone(container), container.Resolve<PhoneLineContainer>());
            try
            {
                // Counts down once per line, so the wait ends only when both 1000 and 1001 have
                // registered.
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

                // Signalled once by the caller's call and once by the callee's call, so the wait
                // proves both ends reached InCall.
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
                // The caller's state is checked at once after HangUp, while the callee learns of
                // the end only through the PBX, so its Completed is awaited.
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
