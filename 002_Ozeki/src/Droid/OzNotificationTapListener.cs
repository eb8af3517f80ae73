/*
 * Turns notification tap and delete broadcasts into .NET events carrying the notification's type,
 * auto-cancel flag and extra data. OzNotificationManager registers the receiver and subscribes to
 * both events.
 */
using System;

using Android.Content;

namespace Ozeki.Droid
{
    public class OzNotificationEventArgs : EventArgs
    {
        public string ExtraData { get; set; }

        public OzNotificationType Type { get; set; }

        public bool AutoCancel { get; set; }

        /// <summary>
        /// The id argument is accepted but not stored.
        /// </summary>
        public OzNotificationEventArgs(int id,string extra, OzNotificationType type, bool autocancel)
        {
            AutoCancel = autocancel;
            ExtraData = extra;
            Type = type;
        }

    }

    public class OzNotificationTapListener : BroadcastReceiver
    {
        public event EventHandler<OzNotificationEventArgs> OnNotificationTap;
        public event EventHandler<OzNotificationEventArgs> OnNotificationDeleted;
        /// <summary>
        /// Missing extras fall back to MessageNotificationID, type 0 and autoCancel true. Args are
        /// built for every intent, but an action matching neither code raises no event.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            var action = intent.Action;
            EventHandler<OzNotificationEventArgs> evt = null;

            string data = intent.GetStringExtra("extradata");
            int id = intent.GetIntExtra("id", OzNotificationManager.MessageNotificationID);
            var type = intent.GetIntExtra("type", 0);
            var autocancel = intent.GetBooleanExtra("autoCancel", true);

            var args = new OzNotificationEventArgs(id, data, (OzNotificationType)type, autocancel);
            if (action == OzNotificationIntentCodes.OzNotificationOnTapIntent)
                evt = OnNotificationTap;
            else if(action == OzNotificationIntentCodes.OzNotificationOnDeleteIntent)
                evt = OnNotificationDeleted;

            evt?.Invoke(this, args);
        }
    }
}
