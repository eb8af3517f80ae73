/*
 * Checks the messages between activities and the kernel service on a device shared through the
 * Phone collection. Tests bind a client the way the activities do, send a message, and see the
 * result either through events of OzFeatureAndroid or through device log lines that
 * DevicePhone.WaitFor matches after a mark. Handlers and callbacks added for a test are removed,
 * and the service unbound, in finally blocks so later tests see none of them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Ozeki.Droid;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Messages between the activities and the kernel service: the starter's, the embedded
    /// browser's and a feature's own.
    /// </summary>
    [Collection("Phone")]
    public class MessengerTests
    {
        readonly DevicePhone _phone;

        public MessengerTests(DevicePhone phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// A client bound to the kernel service, as the activities bind.
        /// </summary>
        static OzKernelServiceConnection bind()
        {
            var connection = new OzKernelServiceConnection();
            var connected = new ManualResetEventSlim();
            connection.OnConnected += (sender, e) => connected.Set();
            var context = Application.Context;
            context.BindService(new Intent(context, OzKernelService.GetServiceClass(context)), connection, Bind.AutoCreate);
            // Binding is asynchronous, so the client is used only after OnConnected, with up to 20
            // s for the service to be created.
            Assert.True(connected.Wait(20000));
            return connection;
        }

        [Fact]
        public void StarterActivityGetsTheBootloaderStateAndTheCredentials()
        {
            // Mark 0 searches the log from its start, since the starter logs at launch rather than
            // in reply to the test.
            _phone.WaitFor(@"^I/Ozeki_ServiceStarter: EvreLin service: Started$", 0);
            // The password is matched as any six non-space characters.
            _phone.WaitFor(@"^I/Ozeki_ServiceStarter: Username: admin • Password: \S{6} • http://", 0);
        }

        [Fact]
        public void EmbeddedBrowserOpensReportsItsStateAndPassesPageNotifications()
        {
            var states = new BlockingCollection<OzActivityState>();
            var notifications = new BlockingCollection<string>();
            EventHandler<OzActivityState> onState = (sender, state) => states.Add(state);
            EventHandler<string> onNotification = (sender, text) => notifications.Add(text);
            // Subscribed before the bind, so no state change is missed.
            OzFeatureAndroid.Instance.OnActivityStateModified += onState;
            OzFeatureAndroid.Instance.OnBrowserNotification += onNotification;
            var connection = bind();
            try
            {
                // The mark is taken before sending, so only log lines written after it can match.
                var mark = _phone.Mark;
                connection.SendMessage_OpenEmbeddedBrowser();
                _phone.WaitFor(@"^I/Ozeki_BrowserActivity: Opening http://127\.0\.0\.1:\d+$", mark);
                Assert.True(states.TryTake(out var state, 20000));
                Assert.Equal(OzActivityState.Resumed, state);

                var browser = DeviceHost.Activities.OfType<OzBrowserActivity>().Last();
                // The notification is handed to the most recently created browser activity, as its
                // page would.
                browser.OnBrowserNotification("{\"Command\":\"newMessage\"}");
                Assert.True(notifications.TryTake(out var text, 20000));
                Assert.Equal("{\"Command\":\"newMessage\"}", text);

                // Finishing the browser must report Paused and then Destroyed, in that order.
                browser.Finish();
                Assert.True(states.TryTake(out state, 20000));
                Assert.Equal(OzActivityState.Paused, state);
                Assert.True(states.TryTake(out state, 20000));
                Assert.Equal(OzActivityState.Destroyed, state);
            }
            finally
            {
                OzFeatureAndroid.Instance.OnActivityStateModified -= onState;
                OzFeatureAndroid.Instance.OnBrowserNotification -= onNotification;
                Application.Context.UnbindService(connection);
            }
        }

        [Fact]
        public void PageNotificationThatIsNoBrowserCallbackIsDropped()
        {
            var connection = bind();
            try
            {
                var mark = _phone.Mark;
                connection.SendMessage_BrowserNotification("not a callback");
                // A text that does not decode as a browser callback is only logged as an error.
                _phone.WaitFor(@"^E/OzekiAndroid_Service: Failed to decode BCM: not a callback$", mark);
            }
            finally
            {
                Application.Context.UnbindService(connection);
            }
        }

        [Fact]
        public void OtherMessagesGoToTheFeatureCallbackOfTheirCode()
        {
            var received = new BlockingCollection<string>();
            // Code 1000 gets a callback that passes on the bundle's data string.
            OzFeatureAndroid.Instance.RegisterCallback(1000, bundle => received.Add(bundle.GetString("data")));
            var connection = bind();
            try
            {
                var data = new Bundle();
                data.PutString("data", "ping");
                connection.SendMessage(1000, data);
                Assert.True(received.TryTake(out var text, 20000));
                Assert.Equal("ping", text);

                var mark = _phone.Mark;
                // Code 1001 has no callback, so the message only produces a log line.
                connection.SendMessage(1001);
                _phone.WaitFor(@"Cannot process data with what 1001\. No callback registered for it\.$", mark);
            }
            finally
            {
                OzFeatureAndroid.Instance.UnregisterCallback(1000);
                Application.Context.UnbindService(connection);
            }
        }
    }
}
