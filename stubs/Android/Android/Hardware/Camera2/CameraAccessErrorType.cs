// Stand-in for the Android API: Android.Hardware.Camera2.CameraAccessErrorType.
namespace Android.Hardware.Camera2
{
    public enum CameraAccessErrorType
    {
        Disconnected = 2,
    }
}
