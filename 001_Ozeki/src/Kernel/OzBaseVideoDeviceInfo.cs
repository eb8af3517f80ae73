using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A video device of the platform: its moniker (the platform's name for it), its number and what
    /// it can stream.
    /// </summary>
    public class OzBaseVideoDeviceInfo
    {
        public string MonikerString { get; protected set; }

        public int DeviceID { get; protected set; }

        public List<OzBaseVideoCapability> Capabilities { get; } = new List<OzBaseVideoCapability>();

        public override string ToString()
        {
            return MonikerString;
        }
    }
}
