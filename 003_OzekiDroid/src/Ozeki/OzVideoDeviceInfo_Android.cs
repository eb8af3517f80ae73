using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Ozeki.Droid;

namespace Ozeki
{
    /// <summary>
    /// A camera of the phone by its Camera2 id, with the sizes it streams in YUV_420_888 and the
    /// fastest frame rate of each.
    /// </summary>
    public class OzVideoDeviceInfo_Android : OzBaseVideoDeviceInfo
    {
        public OzVideoDeviceInfo_Android(string cameraId)
        {
            MonikerString = cameraId;
            int id;
            DeviceID = int.TryParse(cameraId, out id) ? id : 0;

            var manager = (CameraManager)OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Android.Content.Context.CameraService);
            var map = (StreamConfigurationMap)manager.GetCameraCharacteristics(cameraId).Get(CameraCharacteristics.ScalerStreamConfigurationMap);
            foreach (var size in map.GetOutputSizes((int)ImageFormatType.Yuv420888))
            {
                long frameDuration = map.GetOutputMinFrameDuration((int)ImageFormatType.Yuv420888, size);
                Capabilities.Add(new OzVideoCapability_Android(new OzResolution(size.Width, size.Height), frameDuration > 0 ? (int)(1000000000L / frameDuration) : 0));
            }
        }
    }
}
