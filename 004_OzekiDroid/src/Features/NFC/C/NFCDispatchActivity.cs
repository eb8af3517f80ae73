using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;

namespace Ozeki.Droid.Features.NFC.C
{
    /// <summary>
    /// The object of an Android Activity.
    /// The activity onCreate() method runs once started from the intent.
    /// </summary>
    [Activity(Label = "NFCDispatchActivity")]
    [IntentFilter(new[] { NfcAdapter.ActionTagDiscovered })]
    public class NFCDispatchActivity : Android.App.Activity
    {
        /// <summary>
        /// Sets up the activity.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The tag the activity was started for goes to the NFC reader connection in the kernel
            // service, wrapped in a bundle under "tag"; the activity shows nothing and closes.
            Bundle tag = new Bundle();
            tag.PutParcelable("tag", Intent.GetParcelableExtra(NfcAdapter.ExtraTag));
            Intent read = new Intent(OzC_NFCReaderAndroid.NFCACTIONSTR);
            read.PutExtra("tag", tag);
            SendBroadcast(read);
            Finish();
        }
    }
}
