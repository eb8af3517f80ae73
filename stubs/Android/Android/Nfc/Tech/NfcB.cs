// Stand-in for the Android API: Android.Nfc.Tech.NfcB (ISO 14443-3B); the device's tags do not speak it.
namespace Android.Nfc.Tech
{
    public sealed class NfcB : Java.Lang.Object
    {
        NfcB()
        {
        }

        public static NfcB Get(Tag tag)
        {
            return tag.Has("NfcB") ? new NfcB() : null;
        }

        public int MaxTransceiveLength => 253;

        public byte[] GetProtocolInfo()
        {
            return new byte[3];
        }

        public byte[] GetApplicationData()
        {
            return new byte[4];
        }
    }
}
