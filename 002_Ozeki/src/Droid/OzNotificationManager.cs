/*
 * Builds and posts Android notifications for service status, chat messages and downloads, and
 * keeps the latest chat builder so later messages can be appended to it and its small icon
 * swapped. The static constructor registers a broadcast receiver for the tap and delete intents
 * that the pending-intent helpers attach. The listener's callbacks clear the cached message state
 * for message notifications and then re-raise the public events. CreateMultilineNotification seeds
 * the cached builder, which ShowMultiLineNotification, ChangeIconTo and the blink timer reuse
 * until ClearMessageBox drops it. Blinking swaps a transparent icon and the real icon on a
 * one-second System.Timers timer.
 */
using System;
using System.Timers;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Diagnostics;
using Android.OS;
using System.Reflection;

namespace Ozeki.Droid
{
    public static class OzNotificationManager
    {
        /// <summary>
        /// Raised from the broadcast handler after any message-state cleanup, with the class's Type
        /// object as sender because there is no instance.
        /// </summary>
        public static event EventHandler<OzNotificationEventArgs> OnNotificationTapOccured;

        public static event EventHandler<OzNotificationEventArgs> OnNotificationDeleted;

        /// <summary>
        /// CreateNotification always builds on this channel, whatever notification type is passed.
        /// </summary>
        public const string CHANNEL_ID_SERVICE = "OzekiNotifChannel_ServiceStatus";

        /// <summary>
        /// Only CreateMultilineNotification uses this channel.
        /// </summary>
        public const string CHANNEL_ID_CHATS = "OzekiNotifChannel_Chats";

        /// <summary>
        /// Posted with the package name as tag; the pending-intent helpers also put this value in
        /// every intent's "id" extra and use it as the request code.
        /// </summary>
        public const int MessageNotificationID = 1;

        /// <summary>
        /// ShowServiceNotification posts this id without a tag, so it is a separate notification
        /// from any tagged one with the same number.
        /// </summary>
        public const int ServiceNotificationID = 2;

        public const int DownloadNotificationID = 4;

        public const int UnspecifiedNotificationID = 3; 
            
        /// <summary>
        /// Builds the passed params into a notification builder on the service channel. If no pending intent is given,
        /// tap and delete broadcast intents are attached that fire the OnNotification events.
        /// </summary>
        /// <param name="title">Title displayed on the notification</param>
        /// <param name="contentText">Text displayed on the notification</param>
        /// <param name="smallIconId">The resource id of the small icon</param>
        /// <param name="largeIconId">The resource id of the large icon</param>
        /// <param name="pendingIntent">The pending intent used when the notification is pressed</param>
        public static Notification.Builder CreateNotification(int largeIconId, int smallIconId, string title, string contentText, PendingIntent pendingIntent,  string tickerText = "", bool autoCancel = false, bool ongoing = true, OzNotificationType type = OzNotificationType.Unknown, bool priority = false)
        {
            Notification.Builder builder = new Notification.Builder(OzFrameworkAndroid.AndroidExecutionContext, CHANNEL_ID_SERVICE);

            if (!String.IsNullOrEmpty(tickerText))
                builder.SetTicker(tickerText);

            // A caller-supplied intent gets no delete intent, so dismissing that notification does
            // not reach OnNotificationDeleted.
            if (pendingIntent != null)
                builder.SetContentIntent(pendingIntent);
            else
            {
                builder.SetContentIntent(GetPendingTapIntent(type, autoCancel));
                builder.SetDeleteIntent(GetPendingDeleteIntent(type, autoCancel));
            }
            builder.SetAutoCancel(autoCancel);

            builder.SetContentTitle(title);
            builder.SetContentText(contentText);

            // Zero means "no icon" for both ids, leaving the builder's icon unset.
            if (smallIconId != 0)
                builder.SetSmallIcon(smallIconId);

            if (largeIconId != 0)
            {
                // The bitmap is decoded again from resources on every call.
                var largeIcon = BitmapFactory.DecodeResource(OzFrameworkAndroid.AndroidExecutionContext.Resources, largeIconId);
                builder.SetLargeIcon(largeIcon);
            }
                
            builder.SetColor(new Color(0x4CAF50).ToArgb());
            
            builder.SetOngoing(ongoing);
            
            builder.SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis());

            // The priority flag sets only the service category; it does not change channel
            // importance.
            if (priority)
                builder.SetCategory(Notification.CategoryService);

            builder.SetVisibility(NotificationVisibility.Public);

            return builder;
        }


        /// <summary>
        /// Most recent chat builder; null means the next ShowMultiLineNotification starts a new
        /// notification.
        /// </summary>
        private static Notification.Builder _lastMessageBuilder;

        private static Notification.InboxStyle _lastMessageInbox;

        /// <summary>
        /// Running line count used for the "new messages" title; CreateMultilineNotification
        /// overwrites it, and ClearMessageBox leaves it unchanged.
        /// </summary>
        private static int _lastMessageInboxLines;

        /// <summary>
        /// Set by ChangeIconTo and kept afterwards, so later chat notifications and blink frames
        /// reuse it instead of the numeric fallback id.
        /// </summary>
        private static Icon _icon;

        /// <summary>
        /// Transparent blink frame; stays null below API 23 or when the embedded image is not
        /// found.
        /// </summary>
        private static Icon _iconBlink;

        private static OzNotificationTapListener _tapListener;

        /// <summary>
        /// Measures time since the previous ShowMultiLineNotification call; ClearMessageBox does
        /// not reset it.
        /// </summary>
        private static Stopwatch _alertWatch;

        /// <summary>
        /// Runs once on first use of the class, so the receiver is registered exactly once per
        /// process.
        /// </summary>
        static OzNotificationManager()
        {
            _tapListener = new OzNotificationTapListener();
            _tapListener.OnNotificationTap += TapListener_OnNotificationTap;
            _tapListener.OnNotificationDeleted += TapListener_OnNotificationDeleted;

            var filter = new IntentFilter();
            filter.AddAction(OzNotificationIntentCodes.OzNotificationOnTapIntent);
            filter.AddAction(OzNotificationIntentCodes.OzNotificationOnDeleteIntent);

            OzFrameworkAndroid.RegisterBroadcastReceiver(_tapListener, filter);

            createIconBlink();
        }

        private static void ClearMessageBox()
        {
            // Stopping the blink first keeps the timer from re-posting the notification that is
            // being dropped.
            _timerBlink?.Stop();

            _lastMessageBuilder = null;
            _lastMessageInbox = null;
        }

        public static void SetShortcutBadge(int count)
        {
        }

        public static void CancelNotification(OzNotificationType type)
        {
            // Message cancellation also drops the cached builder, so the next message builds a
            // fresh notification instead of appending to the cancelled one.
            if(type == OzNotificationType.Message)
            {
                ClearMessageBox();
            }

            // Uses the package-name tag and the enum value as id, so the notification it removes
            // depends on the numeric value of the type.
            OzFrameworkAndroid.NotificationManager.Cancel(Labeling.AndroidPackageName, (int)type);
        }

        private static int _blinkCount;
        private static int _timerElapsedCount;
        private static Timer _timerBlink;


        /// <summary>
        /// Each blink takes two one-second ticks. With count 3, ticks 0, 2 and 4 show the
        /// transparent icon, ticks 1, 3 and 5 show the real icon, and tick 6 reaches the end: it
        /// stops the timer and restores the real icon.
        /// </summary>
        public static void BlinkOnTaskBar(int count)
        {
            // Icon objects and Icon-based small icons need API 23, so older devices do not blink.
            if ((int)Build.VERSION.SdkInt < 23)
                return;

            _blinkCount = count;
            _timerElapsedCount = 0;

            if (_timerBlink == null)
            {
                _timerBlink = new Timer();
                // When the timer is disposed this handler nulls the field, and the next call
                // creates a new timer.
                _timerBlink.Disposed += timerBlink_Disposed;
            }   
            else
                StopBlinkTimer();
            
            _timerBlink.Elapsed += timerBlink_Elapsed;
            _timerBlink.Interval = 1000;
            _timerBlink.Start();

        }

        private static void StopBlinkTimer()
        {
            if(_timerBlink != null)
            {
                _timerBlink.Stop();
                _timerBlink.Elapsed -= timerBlink_Elapsed;
            }
            _timerElapsedCount = 0;
        }

        private static void timerBlink_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Local copy, because ClearMessageBox may null the field from another thread while
            // this handler runs on a timer thread.
            var builder = _lastMessageBuilder;
            if (builder == null)
            {
                StopBlinkTimer();
                return;
            }

            // The end tick is 2 × count, which always lands on an even tick, so the check below
            // sends it to the restore branch.
            var end = _timerElapsedCount >= (2 * _blinkCount); 

            if(_timerElapsedCount % 2 == 0 && !end)
                SetTransparentIcon();
            else
            {
                if (end)
                    StopBlinkTimer();
                
                if(_icon != null)
                    builder.SetSmallIcon(_icon);
                else
                    builder.SetSmallIcon(17301623);

                Notification notif = builder.Build();

                // Posts with the package tag and id 1, the same pair as MessageNotificationID, so
                // it replaces the chat notification.
                OzFrameworkAndroid.NotificationManager.Notify(Labeling.AndroidPackageName, 1, notif);
            }

            // Incremented after the tick's work, so the first tick is 0 and shows the transparent
            // frame.
            _timerElapsedCount++;
        }

        private static void timerBlink_Disposed(object sender, EventArgs e)
        {
            (sender as Timer).Disposed -= timerBlink_Disposed;
            _timerBlink = null;
        }

        private static void createIconBlink()
        {
            if ((int)Build.VERSION.SdkInt < 23)
                return;

            var manager = OzEmbeddedResourceManager.Instance;
            OzEmbeddedResource emb; 
            Assembly asm = typeof(Ozeki.Droid.OzNotificationManager).Assembly;
            // Resources are cached from this assembly before lookup; if the image is not found,
            // the method returns and _iconBlink stays null.
            manager.CacheResourcesFromAssembly(asm);

            if (!manager.TryGetResource("oztransp16.png", out emb, true))
                return; 

            byte[] contents = emb.Decompress();

            _iconBlink = Android.Graphics.Drawables.Icon.CreateWithData(contents, 0, contents.Length);
        }

        public static void ChangeIconTo(string path)
        {
            if ((int)Build.VERSION.SdkInt < 23)
                return;

            // Without a cached chat builder there is nothing to re-post, and the method returns
            // before loading the resource, so _icon stays unchanged.
            if (_lastMessageBuilder == null)
                return;

            OzEmbeddedResource emb;

            if (!OzEmbeddedResourceManager.Instance.GetResourceFromDirectory_SearchByName(path, out emb))
                return;

            byte[] contents = emb.Decompress();

            _icon = Android.Graphics.Drawables.Icon.CreateWithData(contents, 0, contents.Length);

            _lastMessageBuilder.SetSmallIcon(_icon);

            // Re-posts at once so the new icon shows without waiting for another message.
            ShowMessageNotification(_lastMessageBuilder.Build());
        }

        private static void SetTransparentIcon()
        {
            var builder = _lastMessageBuilder;
            if (builder == null)
                return;

            builder.SetSmallIcon(_iconBlink);

            ShowMessageNotification(builder.Build());
        }

        public static void ShowServiceNotification(Notification notif)
        {
            OzFrameworkAndroid.NotificationManager.Notify(ServiceNotificationID, notif);
        }

        public static void ShowDownloadNotification(Notification notif)
            => OzFrameworkAndroid.NotificationManager.Notify(Labeling.AndroidPackageName, DownloadNotificationID, notif);

        public static void ShowMessageNotification(Notification notif)
            => OzFrameworkAndroid.NotificationManager.Notify(Labeling.AndroidPackageName, MessageNotificationID, notif);

        /// <summary>
        /// Appends lines to the cached chat notification or, when none is cached, builds a new one.
        /// If 2 lines are cached and 1 arrives, the count becomes 3 and the title reads "You have 3
        /// new messages!". An empty array makes Last() throw InvalidOperationException.
        /// </summary>
        public static void ShowMultiLineNotification(params string[] formattedMessagelines)
        {
            if (_lastMessageBuilder == null)
            {
                ShowMessageNotification(CreateMultilineNotification("", formattedMessagelines));
                return;
            }

            // Appends to the same InboxStyle object stored with the builder; SetStyle below
            // reattaches it.
            foreach (string s in formattedMessagelines)
                _lastMessageInbox.AddLine(s);

            _lastMessageInboxLines += formattedMessagelines.Length;

            if (_lastMessageInboxLines > 1)
                _lastMessageBuilder.SetContentTitle($"You have {_lastMessageInboxLines} new messages!");
            else
                _lastMessageBuilder.SetContentTitle($"You have {_lastMessageInboxLines} new message!");

            _lastMessageBuilder.SetStyle(_lastMessageInbox);

            _lastMessageBuilder.SetContentText(formattedMessagelines.Last());

            // Workaround to support Android O: each time a message arrived, new notification was called. Because of this, it is necessary
            // to tell the device, if the invoked notification is called within a second from the previous one.

            bool alertonce = false;

            // The first call ever alerts. Later calls alert only if more than 1000 ms have passed
            // since the previous call: messages 400 ms apart alert once, and messages 1500 ms
            // apart both alert.
            if (_alertWatch == null)
            {
                alertonce = false;
                _alertWatch = new Stopwatch();
                _alertWatch.Start();
            }
            else
                alertonce = _alertWatch.ElapsedMilliseconds <= 1000 ? true : false;

            // Restarting on every call makes the next comparison measure from this call, not from
            // the first one.
            _alertWatch.Restart();
            Console.WriteLine(alertonce);
            // Set the value of setOnlyAlertOnce
            _lastMessageBuilder.SetOnlyAlertOnce(alertonce);

            ShowMessageNotification(_lastMessageBuilder.Build());   
        }


        /// <summary>
        /// Starts a new chat notification and replaces the cached builder, inbox and line count.
        /// One line gives the title "You have 1 unread message!", three give "You have 3 unread
        /// messages!". The ticker falls back to this title, and an empty line array makes Last()
        /// throw.
        /// </summary>
        public static Notification CreateMultilineNotification(string tickerText = "", params string[] formattedMessageLines)
        {
            var builder = new Notification.Builder(OzFrameworkAndroid.AndroidExecutionContext, CHANNEL_ID_CHATS);

            var inboxStyle = new Notification.InboxStyle();

            foreach (string s in formattedMessageLines)
                inboxStyle.AddLine(s);

            string title = "You have " + formattedMessageLines.Length + " unread" + (formattedMessageLines.Length > 1 ? " messages!" : " message!");

            if (String.IsNullOrEmpty(tickerText))
                tickerText = title;

            builder.SetTicker(tickerText);
            bool autoCancel = true;
            //For now, FORCE all multiline notifications to use Message types and autocancel, since too much "special" handling has to be done otherwise
            builder.SetDeleteIntent(GetPendingDeleteIntent(OzNotificationType.Message, autoCancel));
            // Tap and delete intents are forced to the Message type with autoCancel true, so the
            // listener clears the message cache on either action.
            builder.SetContentIntent(GetPendingTapIntent(OzNotificationType.Message, autoCancel));
            builder.SetAutoCancel(autoCancel);

            builder.SetContentTitle(title);
            builder.SetContentText(formattedMessageLines.Last());
            if(_icon != null)
                builder.SetSmallIcon(_icon);
            else
            {
                int iconId = 17301623;
                builder.SetSmallIcon(iconId);
            }
            builder.SetLargeIcon(BitmapFactory.DecodeResource(OzFrameworkAndroid.AndroidExecutionContext.Resources, Ozeki.Platform.Ext.Android.Resource.Mipmap.square));
            builder.SetColor(new Color(0xD3302F).ToArgb());
            builder.SetOngoing(false);
            
            builder.SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis());
            builder.SetStyle(inboxStyle);
            // Caching here is what lets ShowMultiLineNotification, ChangeIconTo and the blink
            // timer work on this notification later.
            _lastMessageBuilder = builder;
            _lastMessageInbox = inboxStyle;
            _lastMessageInboxLines = formattedMessageLines.Length;

            builder.SetCategory(Notification.CategoryMessage);
            builder.SetVisibility(NotificationVisibility.Public);
            // A freshly created notification always alerts; only appended updates can be silenced.
            builder.SetOnlyAlertOnce(false);

            return builder.Build();
        }

        public static void CancelAllNotifications() => OzFrameworkAndroid.NotificationManager.CancelAll();

        /// <summary>
        /// Android treats PendingIntents with the same action and request code as one, so
        /// UpdateCurrent makes each call overwrite the extras of the earlier delete intent. Tap
        /// intents use a different action and stay separate.
        /// </summary>
        private static PendingIntent GetPendingDeleteIntent(OzNotificationType type, bool autoCancel)
        {
            var intent = new Intent(OzNotificationIntentCodes.OzNotificationOnDeleteIntent);

            intent.PutExtra("type", (int)type);
            intent.PutExtra("id", MessageNotificationID);
            intent.PutExtra("autoCancel", autoCancel);
            intent.PutExtra("extradata", string.Empty);

            return PendingIntent.GetBroadcast(OzFrameworkAndroid.AndroidExecutionContext, MessageNotificationID, intent, PendingIntentFlags.UpdateCurrent);
        }

        private static PendingIntent GetPendingTapIntent(OzNotificationType type, bool autoCancel)
        {
            var intent = new Intent(OzNotificationIntentCodes.OzNotificationOnTapIntent);
            intent.PutExtra("type", (int)type);
            intent.PutExtra("id", MessageNotificationID);
            intent.PutExtra("autoCancel", autoCancel);
            intent.PutExtra("extradata", string.Empty);

            return PendingIntent.GetBroadcast(OzFrameworkAndroid.AndroidExecutionContext, MessageNotificationID, intent, PendingIntentFlags.UpdateCurrent);
        }

        /// <summary>
        /// A tapped message notification clears the cache only when it was auto-cancelled, because
        /// otherwise it stays visible and can still be appended to.
        /// </summary>
        private static void TapListener_OnNotificationTap(object sender, OzNotificationEventArgs e)
        {
            if (e.Type == OzNotificationType.Message)
            {
                if(e.AutoCancel)
                    ClearMessageBox();
            }

            CallOnNotificationTapOccured(e);
        }

        /// <summary>
        /// A dismissed message notification is gone, so the cache is always cleared.
        /// </summary>
        private static void TapListener_OnNotificationDeleted(object sender, OzNotificationEventArgs e)
        {
            if(e.Type == OzNotificationType.Message)
            {
                ClearMessageBox();
            }
                
            CallOnNotificationDeleted(e);
        }

        private static void CallOnNotificationTapOccured(OzNotificationEventArgs args)
            => OnNotificationTapOccured?.Invoke(typeof(OzNotificationManager), args);

        private static void CallOnNotificationDeleted(OzNotificationEventArgs args)
            => OnNotificationDeleted?.Invoke(typeof(OzNotificationManager), args);



    }
}
