using System;

namespace Ozeki.Droid
{
    /// <summary>
    /// The program's tray icon on Android: the message notification of OzNotificationManager. Each
    /// message adds a line to it, puts the count of unread messages on the badge, gives it the
    /// message icon and blinks it. Tapping it is the icon's click; tapping or dismissing it marks
    /// the messages read.
    /// </summary>
    public class OzTrayIconAndroid : IOzTrayIcon
    {
        /// <summary>
        /// The icon of the message notification, among the unpacked asset resources.
        /// </summary>
        const string MessageIcon = "OzTrayIconMessage.png";

        const int BlinkCount = 1;

        int _unread;

        public event EventHandler OnClick;

        public OzTrayIconAndroid()
        {
            OzNotificationManager.OnNotificationTapOccured += notificationManager_OnNotificationTapOccured;
            OzNotificationManager.OnNotificationDeleted += notificationManager_OnNotificationDeleted;
        }

        public void ShowMessage(OzMessage message)
        {
            _unread++;
            OzNotificationManager.ShowMultiLineNotification(message.FromAddress + ": " + message.Text);
            OzNotificationManager.SetShortcutBadge(_unread);
            OzNotificationManager.ChangeIconTo(MessageIcon);
            OzNotificationManager.BlinkOnTaskBar(BlinkCount);
        }

        private void notificationManager_OnNotificationTapOccured(object sender, OzNotificationEventArgs e)
        {
            if (e.Type != OzNotificationType.Message)
                return;

            markRead();
            OnClick?.Invoke(this, EventArgs.Empty);
        }

        private void notificationManager_OnNotificationDeleted(object sender, OzNotificationEventArgs e)
        {
            if (e.Type == OzNotificationType.Message)
                markRead();
        }

        private void markRead()
        {
            _unread = 0;
            OzNotificationManager.SetShortcutBadge(_unread);
        }
    }
}
