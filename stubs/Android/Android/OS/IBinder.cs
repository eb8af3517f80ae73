// Stand-in for the Android API: Android.OS.IBinder, the handle a service's OnBind hands to its clients.
namespace Android.OS
{
    public interface IBinder
    {
    }
}
