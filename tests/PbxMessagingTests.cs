/*
 * Drives the loopback PBX with small SIP peers outside calls. In the first test, 1001 registers
 * and 1000 sends a MESSAGE from a second thread while the test thread receives the relayed request
 * on 1001 and answers it. The sender's answer is checked only after that reply and the join. In
 * the second test, a host notifier for message-summary is registered and 1001 subscribes. The PBX
 * sends a NOTIFY with the notifier's current state, and SendNotify then pushes an updated body.
 */
using System.Threading;
using Ozeki.VoIP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Requests outside calls through the PBX on 127.0.0.1, with small SIP phones as extensions:
    /// an instant message routed to an extension, and a subscription served by the host's
    /// notifier.
    /// </summary>
    public class PbxMessagingTests
    {
        /// <summary>
        /// Both tests use this port, so each one stops its PBX in finally. StartPbx's default puts
        /// the transports on Port+1..Port+15, leaving Port+16 and Port+17 free for the peers.
        /// </summary>
        const int Port = 22620;

        [Fact]
        public void MessageIsRoutedToTheExtension()
        {
            var pbx = PbxCallTests.StartPbx(Port);
            try
            {
                using (var sender = new SipPeer(Port, "1000", Port + 16))
                using (var recipient = new SipPeer(Port, "1001", Port + 17))
                {
                    // 1001 registers first with the password LoopbackPbx accepts, giving the PBX a
                    // contact to route the MESSAGE to.
                    Assert.StartsWith("SIP/2.0 200", recipient.Request("REGISTER", "1001", "Expires: 60\r\n", null, "secret"));
                    string answer = null;
                    // The answer is written on this thread and read only after Join, which makes
                    // the write visible to the test thread.
                    var sent = new Thread(() => answer = sender.Request("MESSAGE", "1001", "Content-Type: text/plain\r\n", "hello 1001", "secret"));
                    sent.Start();

                    string message = recipient.Receive(m => m.StartsWith("MESSAGE "));
                    Assert.StartsWith("MESSAGE sip:1001@", message);
                    // The body follows the blank line that ends the headers.
                    Assert.EndsWith("\r\n\r\nhello 1001", message);
                    // The relayed MESSAGE is answered before the sender's final answer is awaited.
                    recipient.Reply(message, 200);
                    sent.Join();
                    Assert.StartsWith("SIP/2.0 200", answer);
                }
            }
            finally
            {
                pbx.Stop();
            }
        }

        /// <summary>
        /// Message waiting of the host: accepts every subscription and tells the count it holds.
        /// </summary>
        class MessageWaiting : INotifier
        {
            /// <summary>
            /// Public so the test can change the state that GetCurrentResourceState reports before
            /// pushing it.
            /// </summary>
            public string Messages = "Messages-Waiting: no";
            public SubscriptionInfo Subscription;

            public string EventType { get { return "message-summary"; } }

            public string ContentType { get { return "application/simple-message-summary"; } }

            public bool IsAcceptableNewSubscription(SubscriptionInfo subscriptionInfo)
            {
                // Keeps the latest subscription so the test can address SendNotify to it.
                Subscription = subscriptionInfo;
                return true;
            }

            public string GetCurrentResourceState(SubscriptionInfo subscriptionInfo)
            {
                return Messages;
            }

            public void OnSubscriptionTerminated(SubscriptionInfo subscriptionInfo)
            {
            }
        }

        [Fact]
        public void SubscriptionIsNotifiedByTheHostsNotifier()
        {
            var pbx = PbxCallTests.StartPbx(Port);
            try
            {
                var notifier = new MessageWaiting();
                var service = pbx.DependencyGraph.Resolve<INotifierService>();
                Assert.True(service.RegisterNotifier(notifier));
                using (var phone = new SipPeer(Port, "1001", Port + 16))
                {
                    Assert.StartsWith("SIP/2.0 200", phone.Request("REGISTER", "1001", "Expires: 60\r\n", null, "secret"));
                    // 202 Accepted is the expected answer to SUBSCRIBE.
                    Assert.StartsWith("SIP/2.0 202", phone.Request("SUBSCRIBE", "1001", "Event: message-summary\r\nExpires: 600\r\n", null, "secret"));

                    string notify = phone.Receive(m => m.StartsWith("NOTIFY "));
                    Assert.Contains("Event: message-summary", notify);
                    // The first NOTIFY carries the current state from GetCurrentResourceState.
                    Assert.EndsWith("\r\n\r\nMessages-Waiting: no", notify);
                    phone.Reply(notify, 200);

                    notifier.Messages = "Messages-Waiting: yes";
                    // The state is pushed to the stored subscription, and the second NOTIFY must
                    // carry it.
                    service.SendNotify(notifier.Subscription, notifier.Messages);
                    notify = phone.Receive(m => m.StartsWith("NOTIFY "));
                    Assert.EndsWith("\r\n\r\nMessages-Waiting: yes", notify);
                    phone.Reply(notify, 200);
                }
            }
            finally
            {
                pbx.Stop();
            }
        }
    }
}
