// Stand-in for the Android API: Android.Telephony.PhoneStateListener. The phone's service state
// does not change, so it is never called.
namespace Android.Telephony
{
    public class PhoneStateListener : Java.Lang.Object
    {
        public virtual void OnServiceStateChanged(ServiceState serviceState)
        {
        }
    }
}
