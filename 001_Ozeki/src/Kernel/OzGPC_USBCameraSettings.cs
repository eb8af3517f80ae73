namespace Ozeki
{
    /// <summary>
    /// The form fields of a camera's device settings (OzVideoDeviceSettings).
    /// </summary>
    public class OzGPC_USBCameraSettings : OzGPC
    {
    }
}
