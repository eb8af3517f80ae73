// Stand-in for the Android API: Android.App.NotificationManager; shown notifications are printed.
using Android.Runtime;

namespace Android.App
{
    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager()
        {
        }

        public void Notify(int id, Notification notification)
        {
            DeviceHost.Notify(id, notification);
        }

        public void Notify(string tag, int id, Notification notification)
        {
            DeviceHost.Notify(id, notification, tag);
        }

        public void Cancel(int id)
        {
            DeviceHost.CancelNotification(id);
        }

        public void Cancel(string tag, int id)
        {
            DeviceHost.CancelNotification(id, tag);
        }

        public void CancelAll()
        {
            DeviceHost.CancelAllNotifications();
        }
    }
}
