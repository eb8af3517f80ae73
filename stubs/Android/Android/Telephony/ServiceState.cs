// Stand-in for the Android API: Android.Telephony.ServiceState.
namespace Android.Telephony
{
    public class ServiceState : Java.Lang.Object
    {
    }
}
