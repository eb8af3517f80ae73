// Stand-in for the Android API: Android.Nfc.Tech.NfcA (ISO 14443-3A), as an NTAG213 tag answers.
namespace Android.Nfc.Tech
{
    public sealed class NfcA : Java.Lang.Object
    {
        NfcA()
        {
        }

        /// <summary>
        /// Null when the tag does not speak NfcA.
        /// </summary>
        public static NfcA Get(Tag tag)
        {
            return tag.Has("NfcA") ? new NfcA() : null;
        }

        public short Sak => 0x00;

        public byte[] GetAtqa()
        {
            return new byte[] { 0x44, 0x00 };
        }
    }
}
