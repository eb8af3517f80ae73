/*
 * Splits the message of one delivery task into SMS parts with the Android SmsManager, and stores
 * one entry per part in five dictionaries that share the same key: the part text, a broadcast
 * PendingIntent for the sent state, one for the delivered state, and fresh submit and delivery
 * reports. All of this runs in the constructor, so Parts, SubmitIntents and DeliveryIntents are
 * filled once it returns. Each intent carries its part key as the "envelopeid" extra, so a
 * broadcast receiver can match it to that part's report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Telephony;
using Ozeki.Common;
using Object = Java.Lang.Object;

namespace Ozeki.Droid
{
    public class OzAndroidSMSPDU : OzManagedItem
    {
        /// <summary>
        /// Joins the message ID and the part index in part keys; for example, ID "abc" split into
        /// three parts gives "abc___0", "abc___1" and "abc___2".
        /// </summary>
        public const string SMSPartIndexDelimiter = "___";

        public Dictionary<string, string> MessageParts;
        public Dictionary<string, PendingIntent> PendingSubmitStateIntents;
        public Dictionary<string, PendingIntent> PendingDeliveryStateIntents;
        public Dictionary<string, OzSubmitReport> MessagePartsSubmitProgress;
        public Dictionary<string, OzDeliveryReport> MessagePartsDeliveryProgress;
        
        public OzMessageDeliveryTask Task { get; private set; }

        public OzMessage Msg { get; private set; }
        public string From { get; private set; }
        public string To { get; private set; }

        public DateTime Submitted { get; set; }
        public DateTime Delivered { get; set; }
        
        public int MessagePartCount { get { return MessageParts.Count; }  }

        public List<string> Parts { get { return MessageParts.Values.ToList(); } }
        public List<PendingIntent> SubmitIntents { get { return PendingSubmitStateIntents.Values.ToList(); } }
        public List<PendingIntent> DeliveryIntents { get { return PendingDeliveryStateIntents.Values.ToList(); } }

        /// <summary>
        /// Shared by all instances and incremented for every pending intent, so each GetBroadcast
        /// call gets a new request code; with UpdateCurrent, a reused code and action would return
        /// the earlier pending intent and overwrite its extras.
        /// </summary>
        private static int _requestID = 0;

        public OzAndroidSMSPDU(OzMessageDeliveryTask task, SmsManager smsManager)
        {
            Task = task;
            Msg = task.Message;
            From = null;
            To = task.Message.Tags.GetTag("To");
            MessageParts = new Dictionary<string, string>();
            PendingSubmitStateIntents = new Dictionary<string, PendingIntent>();
            PendingDeliveryStateIntents = new Dictionary<string, PendingIntent>();
            MessagePartsSubmitProgress = new Dictionary<string, OzSubmitReport>();
            MessagePartsDeliveryProgress = new Dictionary<string, OzDeliveryReport>();

            processMessage(smsManager);
        }

        private void processMessage(SmsManager smsManager)
        {
            String conId = Msg.Tags.GetTag("ConnectionID");
            // The text is divided according to SMS size limits, and each resulting part gets an
            // entry under the same key in all five dictionaries.
            var parts = smsManager.DivideMessage(Msg.Text);
            for (int i = 0; i < parts.Count; i++)
            {
                var id = getPartId(parts, i);
                // Dictionary.Add throws on a duplicate key; within one message the keys differ by
                // index.
                MessageParts.Add(id, parts[i]);
                var intent = getPendingIntentSMS(
                    "SMS_SENT", id,
                    conId);
                PendingSubmitStateIntents.Add(id, intent);
                var deliveredIntent = getPendingIntentSMS( 
                    "SMS_DELIVERED", id, 
                    conId);
                PendingDeliveryStateIntents.Add(id, deliveredIntent);
                MessagePartsSubmitProgress.Add(id, new OzSubmitReport());
                MessagePartsDeliveryProgress.Add(id, new OzDeliveryReport());
            }
        }

        private string getPartId(IList<string> parts, int partIndex)
        {
            // A single-part message keeps the bare message ID, so a key carries an index only when
            // there are two or more parts.
            if (parts.Count < 2) return Msg.ID;
            return Msg.ID + SMSPartIndexDelimiter + partIndex;
        }

        private PendingIntent getPendingIntentSMS(string action, string partId, string connectionId)
        {
            var intent = getIntentSMS(action, partId, connectionId);
            var pendingIntentSMS = PendingIntent.GetBroadcast(OzFrameworkAndroid.AndroidExecutionContext, OzAndroidSMSPDU._requestID++, intent, PendingIntentFlags.UpdateCurrent);
            return pendingIntentSMS;
        }

        private Intent getIntentSMS(string action, string partId, string connectionId)
        {
            var intent = new Intent(action);
            intent.PutExtra("envelopeid", partId);
            // The ConnectionID extra is added only when the tag has a non-empty value.
            if (!string.IsNullOrEmpty(connectionId))
                intent.PutExtra("ConnectionID", connectionId);
    		return intent;
        }

        public override string ToString()
        {
            string str = Msg.Text;
            var sb = new StringBuilder();
            sb.Append("Recipient: ").Append(To).Append(" Message: ").Append(str);
            return sb.ToString();
        }
    }
}
