/*
 * Camera factory that TakeOver installs as the shared factory. It lists one device info per
 * Camera2 camera id from the system camera manager. It creates each camera as an Android camera
 * wrapper and always returns an empty error message.
 */
using System.Collections.Generic;

using Android.Hardware.Camera2;

namespace Ozeki.Droid
{
    public class OzWebCameraFactoryAndroid : Ozeki.OzWebCameraFactory
    {
        private CameraManager _manager;

        public static void TakeOver()
        {
            OzWebCameraFactory.SetInstance(new OzWebCameraFactoryAndroid());
        }

        public OzWebCameraFactoryAndroid()
        {
            _manager = OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Android.Content.Context.CameraService) as CameraManager;
        }

        public override List<OzBaseVideoDeviceInfo> GetDevices()
        {
            List<OzBaseVideoDeviceInfo> devices = new List<OzBaseVideoDeviceInfo>();
            // Ids come straight from the camera manager, so the device order follows its list.
            string[] cameraIds = _manager.GetCameraIdList();
            foreach (var id in cameraIds)
            {
                var device = new OzVideoDeviceInfo_Android(id);
                devices.Add(device);
            }
            return devices;
        }

        public override Camera.ICamera CreateCamera(OzBaseVideoDeviceInfo deviceInfo, OzResolution res, int framerate, out string errorMessage)
        {
            errorMessage = "";

            // Nothing is opened here; the camera is opened only when the capture device creates
            // it.
            return new OzCamera_Android(deviceInfo, res, framerate);
        }
    }
}
