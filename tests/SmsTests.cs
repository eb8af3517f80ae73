using System.Linq;
using System.Text.RegularExpressions;
using Ozeki;
using Ozeki.Droid;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SMS through the phone's SIM cards (slot 1: +36201111111, slot 2: +36302222222).
    /// </summary>
    [Collection("Phone")]
    public class SmsTests
    {
        readonly DevicePhone _phone;

        public SmsTests(DevicePhone phone)
        {
            _phone = phone;
        }

        [Fact]
        public void SentSmsGetsSubmitAndDeliveryReports()
        {
            var mark = _phone.Type("send SIM1 +3670000000 hi");
            var sent = _phone.WaitFor(@"^send: message \w+ to \+3670000000 through SIM1: Successful$", mark);
            var id = Regex.Match(sent, @"message (\w+)").Groups[1].Value;

            _phone.WaitFor(@"\[SIM1\] Message " + id + " submitted", mark);
            _phone.WaitFor(@"\[Kernel\] Message from connection SIM1: .*Delivery report: Delivered to \+3670000000, reference " + id, mark);
        }

        [Fact]
        public void ReceivedSmsIsLoggedByTheKernel()
        {
            var mark = _phone.Type("sms 1 +3612345678 hello kernel");

            _phone.WaitFor(@"\[Kernel\] Message from connection SIM1: from \+3612345678 to \+36201111111: hello kernel$", mark);
        }

        [Fact]
        public void EachSimCardGetsOneConnectedConnection()
        {
            var mark = _phone.Type("list");
            _phone.WaitFor(@"^SIM1 \(SMS Android\): CONNECTED$", mark);
            _phone.WaitFor(@"^SIM2 \(SMS Android\): CONNECTED$", mark);

            mark = _phone.Type("show SIM2");
            _phone.WaitFor(@"Phone number: \+36302222222$", mark);
        }

        [Fact]
        public void SecondConnectionForASimCardIsRefused()
        {
            _phone.WaitFor(@"^SIM1 \(SMS Android\)", _phone.Type("list"));
            var again = OzAndroidSIMCardResolver.GetActiveSimCards()[0].CreateSMSClient();

            Assert.False(OzConnectionManager.Instance.AddProtectedModifiableItem(again));
            Assert.Equal(2, OzConnectionManager.Instance.GetItems().OfType<OzC_SMSClient_Android>().Count());
        }

        [Fact]
        public void SubmitRejectedByTheNetworkIsReportedAsFailed()
        {
            var mark = _phone.Type("send SIM1 not-a-number hi");

            _phone.WaitFor(@"^Radio: SMS from SIM1 \(\+36201111111\) to not-a-number failed", mark);
            _phone.WaitFor(@"\[SIM1\] Message \w+ not submitted: .*Reason: Unknown device failure", mark);
        }

        [Fact]
        public void SmsThatFailedToSendCanBeSentAgain()
        {
            var sim = OzConnectionManager.Instance.GetItems().OfType<OzC_SMSClient_Android>().First(c => c.Name == "SIM1");
            var message = new OzMessage { Text = "again" };
            // The radio refuses a message without a recipient.
            Assert.Equal(OzProcResult.Rejected, sim.In(new OzMessageDeliveryTask(message, "")));
            Assert.Equal(OzProcResult.Successful, sim.In(new OzMessageDeliveryTask(message, "+3670000000")));
        }

        [Fact]
        public void SmsForTheOtherSimCardIsDropped()
        {
            var mark = _phone.Type("sms 2 +3612345678 for the second SIM");

            _phone.WaitFor(@"\[SIM1\] Dropping message, it belongs to another SIM card", mark);
            _phone.WaitFor(@"\[Kernel\] Message from connection SIM2: from \+3612345678 to \+36302222222: for the second SIM$", mark);
        }
    }
}
