/*
 * Drives the Android tray notification through the shared "Phone" fixture: a typed sms command
 * makes the phone post a message notification, and broadcasts carry its tap or delete intent.
 * Every WaitFor matches log lines after a mark, so only output that follows the command counts.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Ozeki.Droid;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tray icon: the message notification with its tap and dismissal.
    /// </summary>
    [Collection("Phone")]
    public class TrayIconTests
    {
        readonly DevicePhone _phone;

        public TrayIconTests(DevicePhone phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// What the message notification's tap or delete intent broadcasts.
        /// </summary>
        static void send(string action)
        {
            // The notification type is sent as an int, with autoCancel set.
            Application.Context.SendBroadcast(new Intent(action).PutExtra("type", (int)OzNotificationType.Message).PutExtra("autoCancel", true));
        }

        [Fact]
        public void MessageShowsOnTheTrayIconWhoseTapOpensTheGui()
        {
            var mark = _phone.Type("sms 1 +3612345678 hello tray");
            // The count and the word "unread" or "new" vary, so the pattern accepts either.
            _phone.WaitFor(@"^Notification 1: You have \d+ (unread|new) messages?! \| \+3612345678: hello tray$", mark);

            mark = _phone.Mark;
            send(OzNotificationIntentCodes.OzNotificationOnTapIntent);
            _phone.WaitFor(@"^I/Ozeki_BrowserActivity: Opening http://", mark);
            // Closes the browser activities opened by the tap.
            foreach (var browser in DeviceHost.Activities.OfType<OzBrowserActivity>())
                browser.Finish();
        }

        [Fact]
        public void DismissedMessagesAreNotCountedAgain()
        {
            var mark = _phone.Type("sms 1 +3612345678 first");
            _phone.WaitFor(@"^Notification 1: .* \| \+3612345678: first$", mark);

            send(OzNotificationIntentCodes.OzNotificationOnDeleteIntent);
            mark = _phone.Type("sms 1 +3612345678 after dismissal");
            // A count of exactly 1 shows that the dismissed message is no longer counted.
            _phone.WaitFor(@"^Notification 1: You have 1 unread message! \| \+3612345678: after dismissal$", mark);
        }
    }
}
