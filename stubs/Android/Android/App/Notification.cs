// Stand-in for the Android API: Android.App.Notification with its Builder and InboxStyle. A shown
// notification is printed as "Notification <id>: <title> | <text> | <subtext>".
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public const string CategoryService = "service";
        public const string CategoryMessage = "msg";
        public const string CategoryProgress = "progress";

        internal Notification(string channelId, string title, string text, string subText)
        {
            ChannelId = channelId;
            Title = title;
            Text = text;
            SubText = subText;
        }

        internal string ChannelId { get; }

        internal string Title { get; }

        internal string Text { get; }

        internal string SubText { get; }

        /// <summary>
        /// Keeps what a shown notification prints; icons, colours, intents and the like are accepted
        /// and not used.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            readonly string _channelId;
            string _title;
            string _text;

            public Builder(Context context, string channelId)
            {
                _channelId = channelId;
            }

            public Builder SetTicker(string tickerText) => this;

            public Builder SetContentIntent(PendingIntent intent) => this;

            public Builder SetDeleteIntent(PendingIntent intent) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentTitle(string title) { _title = title; return this; }

            public Builder SetContentText(string text) { _text = text; return this; }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetSmallIcon(Icon icon) => this;

            public Builder SetLargeIcon(Bitmap b) => this;

            public Builder SetColor(int argb) => this;

            public Builder SetOngoing(bool ongoing) => this;

            public Builder SetWhen(long when) => this;

            public Builder SetCategory(string category) => this;

            public Builder SetVisibility(NotificationVisibility visibility) => this;

            /// <summary>
            /// The style is dropped in this stub, while Android shows an inbox style's lines in the
            /// expanded notification.
            /// </summary>
            public Builder SetStyle(InboxStyle style) => this;

            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;

            public Notification Build()
            {
                return new Notification(_channelId, _title, _text, null);
            }
        }

        public class InboxStyle : Java.Lang.Object
        {
            /// <summary>
            /// The line is discarded here; Android keeps each added line for the expanded view.
            /// </summary>
            public InboxStyle AddLine(string cs) => this;
        }
    }
}
