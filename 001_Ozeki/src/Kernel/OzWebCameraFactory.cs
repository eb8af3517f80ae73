using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Lists and creates the platform's cameras. A platform installs its own with SetInstance.
    /// </summary>
    public abstract class OzWebCameraFactory
    {
        public static OzWebCameraFactory Instance { get; private set; }

        public static void SetInstance(OzWebCameraFactory instance)
        {
            Instance = instance;
        }

        public abstract List<OzBaseVideoDeviceInfo> GetDevices();

        /// <summary>
        /// The camera of the device, to stream pictures of the size at the frame rate; null, with the
        /// reason, when it cannot be made.
        /// </summary>
        public abstract Camera.ICamera CreateCamera(OzBaseVideoDeviceInfo deviceInfo, OzResolution res, int framerate, out string errorMessage);
    }
}
