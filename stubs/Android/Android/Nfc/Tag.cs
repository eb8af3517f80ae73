// Stand-in for the Android API: Android.Nfc.Tag, a tag the phone's NFC reader found.
using System.Text;

namespace Android.Nfc
{
    /// <summary>
    /// A tag as the device hands it in: its id, the technologies it speaks (NfcA always, Ndef when
    /// it carries a text record) and that text.
    /// </summary>
    public sealed class Tag : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly byte[] _id;
        readonly string[] _techList;

        public Tag(byte[] id, string text)
        {
            _id = id;
            Text = text;
            _techList = text == null
                ? new[] { "android.nfc.tech.NfcA" }
                : new[] { "android.nfc.tech.NfcA", "android.nfc.tech.Ndef" };
        }

        /// <summary>
        /// The text of the tag's NDEF record; null for a tag without one.
        /// </summary>
        internal string Text { get; }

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

        public override string ToString()
        {
            var sb = new StringBuilder("TAG: Tech [");
            sb.Append(string.Join(", ", _techList)).Append("]");
            return sb.ToString();
        }
    }
}
