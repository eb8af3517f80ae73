// Stand-in for the Android API: Android.Nfc.Tech.MifareClassic; the device's tags do not speak it.
namespace Android.Nfc.Tech
{
    public sealed class MifareClassic : Java.Lang.Object
    {
        public enum MifareClassicType
        {
            Unknown = -1,
            Classic = 0,
            Plus = 1,
            Pro = 2
        }

        MifareClassic()
        {
        }

        public static MifareClassic Get(Tag tag)
        {
            return tag.Has("MifareClassic") ? new MifareClassic() : null;
        }

        public int MaxTransceiveLength => 253;
        /// <summary>
        /// Fixed to a 1K card; Android reads these from the tag's SAK.
        /// </summary>
        public int BlockCount => 64;
        public int SectorCount => 16;
        public int Size => 1024;
        public MifareClassicType Type => MifareClassicType.Classic;
    }
}
