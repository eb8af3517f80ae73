// Stand-in for the Android API: Android.Hardware.Camera2.CameraError, why a camera device failed.
namespace Android.Hardware.Camera2
{
    public enum CameraError
    {
        CameraInUse = 1,
    }
}
