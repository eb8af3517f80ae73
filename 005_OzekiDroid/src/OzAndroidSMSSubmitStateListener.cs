/*
 * Receives SMS sent-state broadcasts and turns them into OzSMSAndroidArgs. The envelope and
 * connection IDs come from intent extras and the state comes from the broadcast result code, and
 * the result is raised through SubmitStateUpdateReceived. Intents missing either ID are logged and
 * not forwarded.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Widget;
using Ozeki.Droid;
using Android.Content.Res;

namespace Ozeki.Droid
{
    ///<summary>
    ///Implements the structure that would be receiving the SMS state responses
    ///</summary>
    [BroadcastReceiver(Enabled = true, Label = "SMS Submit state receiver")]
    class OzAndroidSMSSubmitStateListener : BroadcastReceiver
    {
        ///<summary>
        ///Log source
        ///</summary>
        public OzLogSource LogSource { get; set; }

        ///<summary>
        ///On submit state update received
        ///</summary>
        public event EventHandler<OzSMSAndroidArgs> SubmitStateUpdateReceived;

        ///<summary>
        ///Inherits the interface method and forwards it to an event
        ///</summary>
        public override void OnReceive(Context context, Intent intent)
        {
            string envId = intent.GetStringExtra("envelopeid");
            string connId = intent.GetStringExtra("ConnectionID");
            // A missing envelope ID means the sent broadcast came from an SMS this code did not
            // tag, so it is only traced.
            if (envId == null)
            {
                OzLogger.Log(LogSource, LogLevel.Trace, "Submit state intent received, but contains no envelope ID it belongs to an sms sent by another applications");
                return;
            }
            if (connId == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Submit state intent received for " + envId + ", but contains no Connection ID.");
                return;
            }
            OzSMSAndroid_MessageState state = OzSMSAndroid_MessageState.Unknown;

            // Canceled and any code not listed leave the state Unknown; the update is forwarded
            // either way.
            switch (ResultCode)
            {
                case Result.Ok:
                    state = OzSMSAndroid_MessageState.Sent;
                    break;

                case Result.Canceled:
                    break;

                // Result.FirstUser has the value 1, so the four cases below cover result codes 1
                // to 4. Android's SmsManager uses these codes for generic failure, radio off, null
                // PDU and no service.
                case Result.FirstUser:
                    state = OzSMSAndroid_MessageState.Failure;
                    break;

                case Result.FirstUser + 1:
                    state = OzSMSAndroid_MessageState.RadioOFF;
                    break;

                case Result.FirstUser + 2:
                    state = OzSMSAndroid_MessageState.NullPDU;
                    break;

                case Result.FirstUser + 3:
                    state = OzSMSAndroid_MessageState.NoService;
                    break;
            }

            OzLogger.Log(LogSource, LogLevel.Trace, String.Format("Received submit state intent for {0}, submit state={1}", envId, state));
            CallOnStateUpdateReceived(state, envId, connId);
        }

        private void CallOnStateUpdateReceived(OzSMSAndroid_MessageState state, string id, string connId)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            SubmitStateUpdateReceived?.Invoke(this, new OzSMSAndroidArgs(state, id, connId));
        }
    }
}
