// Stand-in for the Android API: Android.Nfc.Tech.Ndef, as an NTAG213 tag (NFC Forum type 2) answers.
namespace Android.Nfc.Tech
{
    public sealed class Ndef : Java.Lang.Object
    {
        public const string NfcForumType2 = "org.nfcforum.ndef.type2";

        Ndef()
        {
        }

        /// <summary>
        /// Null when the tag holds no NDEF message.
        /// </summary>
        public static Ndef Get(Tag tag)
        {
            return tag.Has("Ndef") ? new Ndef() : null;
        }

        public int MaxSize => 137;

        public bool IsWritable => true;

        public string Type => NfcForumType2;
    }
}
