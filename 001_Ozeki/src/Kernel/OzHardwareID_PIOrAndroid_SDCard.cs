using System.IO;

namespace Ozeki
{
    /// <summary>
    /// The SD card's card identification register, as the kernel lists it.
    /// </summary>
    public class OzHardwareID_PIOrAndroid_SDCard : OzHardwareID
    {
        const string CidPath = "/sys/block/mmcblk0/device/cid";

        public OzHardwareID_PIOrAndroid_SDCard()
        {
            BetuKod = OzHardwareIDLetter.HDD;
        }

        public override string GetHardwareIDString()
        {
            try
            {
                return File.Exists(CidPath) ? File.ReadAllText(CidPath).Trim() : string.Empty;
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }
    }
}
