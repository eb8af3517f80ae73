// Stand-in for the Android API: Android.App.NotificationChannel.
using Android.Media;

namespace Android.App
{
    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name and importance are dropped here, while Android keeps both.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        internal string Id { get; }

        public void SetShowBadge(bool showBadge)
        {
        }

        public void SetSound(Android.Net.Uri sound, AudioAttributes audioAttributes)
        {
        }
    }
}
