// Stand-in for the Android API: Android.Nfc.NfcAdapter, the phone's NFC reader.
namespace Android.Nfc
{
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraId = "android.nfc.extra.ID";

        /// <summary>
        /// Whether the phone has an NFC reader (it has one unless the device says otherwise).
        /// </summary>
        public static bool Present { get; set; } = true;

        internal NfcAdapter()
        {
        }
    }
}
