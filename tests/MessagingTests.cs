/*
 * Runs two softphones, and a hand-written SIP notifier, over UDP on the loopback address to check
 * instant messages and event subscriptions. The message tests use CallTests.Phone and
 * CallTests.Connect and collect events in blocking collections, since events come on the stack's
 * own threads. Notify plays registrar and notifier on a bare UdpClient and keeps a fixed order:
 * answer REGISTER before the line subscribes, answer SUBSCRIBE before sending NOTIFY, and see the
 * 200 to the NOTIFY before the notification is taken. Each test uses its own ports, so tests don't
 * collide.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Instant messages and subscriptions of the softphone side of 001 VoIP on 127.0.0.1:
    /// messages between two softphones (out of and in a call), and a line that subscribes to
    /// message waiting and dialog state at a small notifier in the test.
    /// </summary>
    public class MessagingTests
    {
        [Fact]
        public void InstantMessageOutOfDialogArrives()
        {
            // a listens on 32200 and b on 32210; the message below goes straight to b's port.
            using (var a = new CallTests.Phone(32200))
            using (var b = new CallTests.Phone(32210))
            {
                var received = new BlockingCollection<InstantMessage>();
                var answered = new BlockingCollection<SIPInstantMessageResult>();
                b.Line.InstantMessaging.MessageReceived += (s, e) => received.Add(e);
                a.Line.InstantMessaging.ResponseReceived += (s, e) => answered.Add(e);
                // Addressed straight to an IP and port, so no registrar or call is needed.
                Assert.True(a.Line.InstantMessaging.SendDirectIPMessage(new InstantMessage("200", "hello", "text/plain"), "127.0.0.1:32210"));

                InstantMessage message;
                // The receiver gets content and type, and the sender learns from the response that
                // it was delivered; each wait gives up after 5 s.
                Assert.True(received.TryTake(out message, 5000));
                Assert.Equal("hello", message.Content);
                Assert.Equal("text/plain", message.ContentType);
                SIPInstantMessageResult result;
                Assert.True(answered.TryTake(out result, 5000));
                Assert.True(result.Delivered);
            }
        }

        [Fact]
        public void InstantMessageInDialogArrives()
        {
            using (var a = new CallTests.Phone(32220))
            using (var b = new CallTests.Phone(32230))
            {
                // Item1 is the call that sends and Item2 the one that receives, so the message
                // travels inside the call's dialog.
                var calls = CallTests.Connect(a, b);
                var received = new BlockingCollection<InstantMessage>();
                var answered = new BlockingCollection<SIPInstantMessageResult>();
                calls.Item2.InstantMessageReceived += (s, e) => received.Add(e);
                calls.Item1.InstantMessageResponseReceived += (s, e) => answered.Add(e);
                Assert.True(calls.Item1.SendInstantMessage("in the call"));

                InstantMessage message;
                Assert.True(received.TryTake(out message, 5000));
                Assert.Equal("in the call", message.Content);
                SIPInstantMessageResult result;
                Assert.True(answered.TryTake(out result, 5000));
                Assert.True(result.Delivered);
                // The call is hung up before the phones are disposed.
                calls.Item1.HangUp();
            }
        }

        /// <summary>
        /// The line of 1000 registers at the notifier on the port (which takes it without a
        /// challenge), subscribes to the event there and gets one NOTIFY with the body; gives the
        /// notification the subscription reports.
        /// </summary>
        static SIPEventNotificationArgs Notify(int port, SIPEventType eventType, string contentType, string body)
        {
            // The softphone takes ports port + 1 to port + 19 and leaves port itself to the
            // notifier; the two callers start 20 apart so their ranges don't overlap.
            var container = new SoftphoneDependencyGraph().CreateDependencyContainer(port + 1, port + 19, "test", "test", AuthenticationScheme.DigestMD5);
            SipTests.UseRealUdp(container, port + 1, port + 19);
            ISoftPhone softphone = new ProtectedSoftPhone(new NewSoftphone(container), container.Resolve<PhoneLineContainer>());
            using (var notifier = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
            {
                try
                {
                    var registered = new ManualResetEventSlim();
                    var account = new SIPAccount(true, "User", "1000", "1000", "secret", "127.0.0.1", port);
                    // The account points at the notifier's port, so both REGISTER and SUBSCRIBE go
                    // to it.
                    IPhoneLine line = softphone.CreatePhoneLine(new PhoneLineConfiguration(account) { LocalAddress = "127.0.0.1" });
                    line.RegistrationStateChanged += (s, e) => { if (e.State == RegState.RegistrationSucceeded) registered.Set(); };
                    softphone.RegisterPhoneLine(line);
                    IPEndPoint phone;
                    string register = LineRegistrationTests.Receive(notifier, out phone, "REGISTER");
                    string contact = register.Split("\r\n").First(l => l.StartsWith("Contact:"));
                    // The 200 OK echoes the phone's Contact with expires=60 and sends no
                    // challenge, which completes registration.
                    LineRegistrationTests.Send(notifier, LineRegistrationTests.Answer(register, "SIP/2.0 200 OK", contact + ";expires=60\r\n"), phone);
                    Assert.True(registered.Wait(5000));

                    var notifications = new BlockingCollection<SIPEventNotificationArgs>();
                    // The subscription is created and subscribed through the line only after
                    // registration succeeded.
                    ISIPSubscription subscription = ((AbstractPhoneLine)line).Subscription.Create(eventType);
                    subscription.NotificationReceived += (s, e) => notifications.Add(e);
                    Assert.True(((AbstractPhoneLine)line).Subscription.Subscribe(subscription));

                    string subscribe = LineRegistrationTests.Receive(notifier, out phone, "SUBSCRIBE sip:1000@127.0.0.1");
                    // The SUBSCRIBE must name the event type in its Event header.
                    Assert.Contains("Event: " + eventType.AsString(), subscribe);
                    string ok = LineRegistrationTests.Answer(subscribe, "SIP/2.0 200 OK", "Expires: 60\r\nContact: <sip:1000@127.0.0.1:" + port + ">\r\n");
                    LineRegistrationTests.Send(notifier, ok, phone);

                    // The NOTIFY goes in the subscription's dialog: from the To of the answer to
                    // the Contact of the SUBSCRIBE.
                    string[] head = ok.Split("\r\n");
                    // The request URI is the address inside the Contact line of the REGISTER, and
                    // From and To swap the answer's To and From so the tags match the
                    // subscription's dialog.
                    string notify = "NOTIFY " + contact.Substring(contact.IndexOf('<') + 1).Split('>')[0] + " SIP/2.0\r\n" +
                        "Via: SIP/2.0/UDP 127.0.0.1:" + port + ";branch=z9hG4bKnotify1\r\n" +
                        "Max-Forwards: 70\r\n" +
                        "From: " + head.First(l => l.StartsWith("To:")).Substring(3).Trim() + "\r\n" +
                        "To: " + head.First(l => l.StartsWith("From:")).Substring(5).Trim() + "\r\n" +
                        head.First(l => l.StartsWith("Call-ID:")) + "\r\n" +
                        "CSeq: 1 NOTIFY\r\n" +
                        "Contact: <sip:1000@127.0.0.1:" + port + ">\r\n" +
                        "Event: " + eventType.AsString() + "\r\n" +
                        "Subscription-State: active;expires=60\r\n" +
                        "Content-Type: " + contentType + "\r\n" +
                        "Content-Length: " + System.Text.Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body;
                    // Content-Length was counted in UTF-8 bytes, since SIP measures the body in
                    // bytes, not characters.
                    LineRegistrationTests.Send(notifier, notify, phone);
                    // The phone's 200 to the NOTIFY is awaited before the notification is taken.
                    LineRegistrationTests.Receive(notifier, out phone, "SIP/2.0 200", "NOTIFY");

                    SIPEventNotificationArgs notification;
                    Assert.True(notifications.TryTake(out notification, 5000));
                    return notification;
                }
                finally
                {
                    // Closed in finally, so the softphone's ports are freed even when an assertion
                    // fails.
                    softphone.Close();
                }
            }
        }

        [Fact]
        public void MessageWaitingNotificationIsReported()
        {
            // The body says messages are waiting, with 2 new, 8 old and 1 urgent new voice
            // message.
            var summary = Notify(32240, SIPEventType.MessageSummary, "application/simple-message-summary",
                "Messages-Waiting: yes\r\nVoice-Message: 2/8 (1/0)\r\n").MessageSummary;
            Assert.NotNull(summary);
            Assert.True(summary.MessageWaiting);
            MessageSummaryLine voice = summary.MessageSummaryLines.Single();
            Assert.Equal(2, voice.NewMessages);
            Assert.Equal(8, voice.OldMessages);
            Assert.Equal(1, voice.UrgentNewMessages);
        }

        [Fact]
        public void DialogStateNotificationIsReported()
        {
            var info = Notify(32260, SIPEventType.Dialog, "application/dialog-info+xml",
                "<?xml version=\"1.0\"?>\r\n<dialog-info xmlns=\"urn:ietf:params:xml:ns:dialog-info\" version=\"1\" state=\"full\" entity=\"sip:1001@127.0.0.1\">" +
                "<dialog id=\"d1\" call-id=\"c1\" direction=\"initiator\"><state>confirmed</state></dialog></dialog-info>").DialogEventInfo;
            Assert.NotNull(info);
            Assert.Equal("sip:1001@127.0.0.1", info.Entity);
            // The body holds one dialog in state confirmed, and the entity comes from the root
            // element.
            Assert.Equal("confirmed", info.Dialog.Single().State.State);
        }
    }
}
