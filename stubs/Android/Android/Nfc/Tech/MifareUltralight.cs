// Stand-in for the Android API: Android.Nfc.Tech.MifareUltralight; the device's tags do not speak it.
namespace Android.Nfc.Tech
{
    public sealed class MifareUltralight : Java.Lang.Object
    {
        public enum MifareUltralightType
        {
            Unknown = -1,
            Ultralight = 1,
            UltralightC = 2
        }

        MifareUltralight()
        {
        }

        public static MifareUltralight Get(Tag tag)
        {
            return tag.Has("MifareUltralight") ? new MifareUltralight() : null;
        }

        public int MaxTransceiveLength => 64;
        public MifareUltralightType Type => MifareUltralightType.Ultralight;
    }
}
