// Stand-in for the Android API: Android.Nfc.Tech.NfcF (JIS 6319-4); the device's tags do not speak it.
namespace Android.Nfc.Tech
{
    public sealed class NfcF : Java.Lang.Object
    {
        NfcF()
        {
        }

        public static NfcF Get(Tag tag)
        {
            return tag.Has("NfcF") ? new NfcF() : null;
        }

        public int MaxTransceiveLength => 254;

        public byte[] GetSystemCode()
        {
            return new byte[2];
        }

        public byte[] GetManufacturer()
        {
            return new byte[8];
        }
    }
}
