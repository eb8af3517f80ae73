/*
 * Receives SMS broadcast intents, drops those whose "subscription" extra names another SIM, joins
 * the non-status-report parts into one OzMessage and raises IncomingSMSReceived with it. Each
 * listener is bound to one subscription ID, and any exception while reading the intent is logged
 * as an error rather than thrown.
 */
using System;
using Android.Content;

using Ozeki;
using Android.Telephony;

namespace Ozeki.Droid
{
    ///<summary>
    ///Listener class that listens for incoming intents and them forwards them to the instances ots registered method
    ///</summary>
    [BroadcastReceiver(Enabled = true, Label = "SMS Receiver")]
    public class OzAndroidIncomingSMSListener : BroadcastReceiver
    {
        public OzLogSource LogSource { get; set; }

        /// <summary>
        /// Subscription ID this listener accepts; it is compared with the intent's "subscription"
        /// extra.
        /// </summary>
        private int Subscription;
        ///<summary>
        /// On SMS Received event handler
        ///</summary>
        public event EventHandler<OzAndroidIncomingSMSArgs> IncomingSMSReceived;

        /// <summary>
        /// Chains to the int constructor, so a listener created without arguments accepts
        /// subscription 0.
        /// </summary>
        public OzAndroidIncomingSMSListener() : this(0)
        {
        }
        public OzAndroidIncomingSMSListener(int subscriptionID = 0)
            :base()
        {
            Subscription = subscriptionID;
        }

        ///<summary>
        ///Inherits the interface method
        ///</summary>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (intent.Extras == null)
                    return;

                var smsMessages = Android.Provider.Telephony.Sms.Intents.GetMessagesFromIntent(intent);

                var myKeys = intent.Extras.KeySet();

                // -1 stands for an intent without a "subscription" extra, and such messages are
                // always accepted.
                int current = intent.Extras.GetInt("subscription", -1);

                if (current != -1 && current != Subscription)
                {
                    OzLogger.Log(LogSource, LogLevel.Trace, "Dropping message, it belongs to another SIM card");
                    return;
                }
                //getting all content in one message
                String msg= String.Empty;
                bool useThis = false;
                // A long SMS arrives as several parts whose bodies are appended in intent order,
                // so parts "Hel" and "lo" give "Hello". Status reports are skipped, and useThis
                // stays false when every part is one, so no event is raised.
                foreach (var smsMessage in smsMessages)
                {
                    if (!smsMessage.IsStatusReportMessage)
                    {                        
                        msg += smsMessage.MessageBody;
                        useThis = true;
                    }
                }
                if (useThis)
                {
                    var env = new OzMessage();

                    env.Text = msg;
                    // The sender is taken from the first part only.
                    env.FromAddress = smsMessages[0].OriginatingAddress;
                    env.Tags.AddTag("From", smsMessages[0].OriginatingAddress);

                    CallOnIncomingSMSReceived(env);
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Receiving incoming sms intent failed due to and exception: " + ex.Message);
            }
        }

        private void CallOnIncomingSMSReceived(OzMessage env)
        {
            if (IncomingSMSReceived != null)
                IncomingSMSReceived(this, new OzAndroidIncomingSMSArgs(env));
        }
    }

    
}
