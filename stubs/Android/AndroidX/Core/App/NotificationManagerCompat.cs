// Stand-in for the Android API: AndroidX.Core.App.NotificationManagerCompat; shown notifications are printed.
using Android.App;
using Android.Content;
using Android.Runtime;

namespace AndroidX.Core.App
{
    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        NotificationManagerCompat()
        {
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        public void Notify(int id, Notification notification)
        {
            DeviceHost.Notify(id, notification);
        }

        public void Cancel(int id)
        {
            DeviceHost.CancelNotification(id);
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // Only the channel's id is passed on, whereas AndroidX registers the whole channel.
            DeviceHost.CreateNotificationChannel(channel.Id);
        }
    }
}
