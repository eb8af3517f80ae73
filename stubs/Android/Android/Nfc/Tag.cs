// Stand-in for the Android API: Android.Nfc.Tag, a tag the phone's NFC reader found.
namespace Android.Nfc
{
    /// <summary>
    /// A tag as the device hands it in: its id, and the technologies it speaks (NfcA always, Ndef
    /// when it carries a text record).
    /// </summary>
    public sealed class Tag : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly byte[] _id;
        readonly string[] _techList;

        public Tag(byte[] id, string text)
        {
            _id = id;
            _techList = text == null
                ? new[] { "android.nfc.tech.NfcA" }
                : new[] { "android.nfc.tech.NfcA", "android.nfc.tech.Ndef" };
        }

        public byte[] GetId()
        {
            return (byte[])_id.Clone();
        }

        public string[] GetTechList()
        {
            return (string[])_techList.Clone();
        }

        internal bool Has(string tech)
        {
            return System.Array.IndexOf(_techList, "android.nfc.tech." + tech) >= 0;
        }
    }
}
