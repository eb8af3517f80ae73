// Stand-in for the phone's side (not an Android API): a receiver registered at run time.
using Android.Content;
using Android.OS;

namespace Android.Runtime
{
    internal sealed class ReceiverRecord
    {
        public ReceiverRecord(BroadcastReceiver receiver, IntentFilter filter, Context context, Looper looper)
        {
            Receiver = receiver;
            Filter = filter;
            Context = context;
            Looper = looper;
        }

        public BroadcastReceiver Receiver { get; }

        public IntentFilter Filter { get; }

        public Context Context { get; }

        public Looper Looper { get; }

        public void Deliver(Intent intent, Android.App.Result code = Android.App.Result.Ok)
        {
            Looper.Post(() => { Receiver.ResultCode = code; Receiver.OnReceive(Context, intent); });
        }
    }
}
