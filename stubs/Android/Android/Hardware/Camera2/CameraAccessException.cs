// Stand-in for the Android API: Android.Hardware.Camera2.CameraAccessException.
namespace Android.Hardware.Camera2
{
    public class CameraAccessException : Java.Lang.Throwable
    {
        public CameraAccessException(CameraAccessErrorType problem) : base("Camera access error: " + problem)
        {
            Reason = problem;
        }

        public CameraAccessErrorType Reason { get; }
    }
}
