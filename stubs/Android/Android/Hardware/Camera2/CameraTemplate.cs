// Stand-in for the Android API: Android.Hardware.Camera2.CameraTemplate, the kinds of capture request.
namespace Android.Hardware.Camera2
{
    public enum CameraTemplate
    {
        Preview = 1,
    }
}
