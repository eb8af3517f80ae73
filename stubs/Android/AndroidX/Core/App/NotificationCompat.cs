// Stand-in for the Android API: AndroidX.Core.App.NotificationCompat and its Builder.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        NotificationCompat()
        {
        }

        /// <summary>
        /// Keeps what a shown notification prints (title, text, subtext); the rest is accepted and
        /// not used.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            readonly string _channelId;
            string _title;
            string _text;
            string _subText;

            public Builder(Context context, string channelId)
            {
                _channelId = channelId;
            }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetLargeIcon(Bitmap icon) => this;

            public Builder SetContentTitle(string title) { _title = title; return this; }

            public Builder SetContentText(string text) { _text = text; return this; }

            public Builder SetSubText(string text) { _subText = text; return this; }

            public Builder SetTicker(string tickerText) => this;

            public Builder SetColor(int argb) => this;

            public Builder SetCategory(string category) => this;

            public Builder SetVisibility(int visibility) => this;

            public Builder SetSilent(bool silent) => this;

            public Builder SetContentIntent(PendingIntent intent) => this;

            /// <summary>
            /// Build requires no small icon here, but Android rejects a notification posted without
            /// one.
            /// </summary>
            public Notification Build()
            {
                return new Notification(_channelId, _title, _text, _subText);
            }
        }
    }
}
