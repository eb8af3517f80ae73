// Stand-in for the Android API: Android.Nfc.Tech.IsoDep (ISO 14443-4); the device's tags do not speak it.
namespace Android.Nfc.Tech
{
    public sealed class IsoDep : Java.Lang.Object
    {
        IsoDep()
        {
        }

        public static IsoDep Get(Tag tag)
        {
            return tag.Has("IsoDep") ? new IsoDep() : null;
        }

        public int MaxTransceiveLength => 261;

        public bool IsExtendedLengthApduSupported => false;

        public byte[] GetHiLayerResponse()
        {
            return new byte[0];
        }

        public byte[] GetHistoricalBytes()
        {
            return new byte[0];
        }
    }
}
