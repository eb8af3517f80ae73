using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Which video device to use (by its moniker) and how: picture size and frame rate; zeros leave
    /// them to the device.
    /// </summary>
    [DataContract(Name = "OzVideoDeviceSettings", Namespace = "Ozeki")]
    public class OzVideoDeviceSettings
    {
        [DataMember]
        public string DeviceID { get; set; }

        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        [DataMember]
        public int FrameRate { get; set; }
    }
}
