// Stand-in for the Android API: Android.Nfc.NfcManager, the NFC system service.
namespace Android.Nfc
{
    public sealed class NfcManager : Java.Lang.Object
    {
        /// <summary>
        /// The reader; null on a phone without NFC.
        /// </summary>
        public NfcAdapter DefaultAdapter => NfcAdapter.Present ? new NfcAdapter() : null;
    }
}
