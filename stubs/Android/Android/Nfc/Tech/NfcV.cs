// Stand-in for the Android API: Android.Nfc.Tech.NfcV (ISO 15693); the device's tags do not speak it.
namespace Android.Nfc.Tech
{
    public sealed class NfcV : Java.Lang.Object
    {
        NfcV()
        {
        }

        public static NfcV Get(Tag tag)
        {
            return tag.Has("NfcV") ? new NfcV() : null;
        }

        public sbyte DsfId => 0;

        public sbyte ResponseFlags => 0;

        public int MaxTransceiveLength => 253;
    }
}
