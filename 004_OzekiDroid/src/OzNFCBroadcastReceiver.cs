/*
 * An Android broadcast receiver that reads an NFC Tag from a Bundle stored under the "tag" extra
 * and raises OnNFCReadOccured with it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Android.OS;
using System;

namespace Ozeki.Droid
{
    public class OzNFCBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler<OzEventArgs<Tag>> OnNFCReadOccured;

        public override void OnReceive(Context context, Intent intent)
        {
            Tag tag = (intent.GetParcelableExtra("tag") as Bundle).GetParcelable("tag") as Tag;

            OnNFCReadOccured.Raise(this, new OzEventArgs<Tag>(tag));
        }
    }
}
