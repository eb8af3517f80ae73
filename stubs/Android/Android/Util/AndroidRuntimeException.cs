// Stand-in for the Android API: Android.Util.AndroidRuntimeException.
namespace Android.Util
{
    public class AndroidRuntimeException : Java.Lang.Throwable
    {
        public AndroidRuntimeException(string message) : base(message)
        {
        }
    }
}
