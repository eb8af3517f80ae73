/*
 * Receives SMS delivery-report broadcasts, reads the "envelopeid" and "ConnectionID" extras, maps
 * the broadcast result code to a message state and raises DeliveryStateUpdateReceived with all
 * three. Intents missing either extra are logged and ignored.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Widget;

namespace Ozeki.Droid
{
    ///<summary>
    ///Implements the structure that would be receiving the SMS state responses
    ///</summary>
    [BroadcastReceiver(Enabled = true, Label = "SMS Delivery state receiver")]
    class OzAndroidSMSDeliveryStateListener : BroadcastReceiver
    {
        public OzLogSource LogSource { get; set; }

        public event EventHandler<OzSMSAndroidArgs> DeliveryStateUpdateReceived;

        ///<summary>
        ///Inherits the interface method and forwards it to an event
        ///</summary>
        public override void OnReceive(Context context, Intent intent)
        {
            string envId = intent.GetStringExtra("envelopeid");
            string connId = intent.GetStringExtra("ConnectionID");
            // Intents without an envelope ID are treated as belonging to another application and
            // are only traced.
            if (envId == null)
            {
                OzLogger.Log(LogSource, LogLevel.Trace, "Delivery state intent received, but contains no envelope ID. It belongs to an sms sent by another applications");
                return;
            }
            if (connId == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Delivery state intent received for " + envId + ", but contains no Connection ID.");
                return;
            }
            OzSMSAndroid_MessageState state = OzSMSAndroid_MessageState.Unknown;

            // Ok becomes Delivered and Canceled becomes DeliveryCanceled; any other result code
            // leaves the state Unknown, but the update is still forwarded.
            switch (ResultCode)
            {
                case Result.Ok:
                    state = OzSMSAndroid_MessageState.Delivered;
                    break;

                case Result.Canceled:
                    state = OzSMSAndroid_MessageState.DeliveryCanceled;
                    break;
            }

            OzLogger.Log(LogSource, LogLevel.Trace, "Received delivery intent for " + envId + ", DeliveryState = " + state.ToString());


            CallOnStateUpdateReceived(state, envId, connId);
        }

        /// <summary>
        /// Raises the event only when a handler is attached; with none, the update is dropped.
        /// </summary>
        private void CallOnStateUpdateReceived(OzSMSAndroid_MessageState state, string id, string connId)
        {
            if (DeliveryStateUpdateReceived != null)
                DeliveryStateUpdateReceived(this, new OzSMSAndroidArgs(state, id, connId));
        }
    }
}
