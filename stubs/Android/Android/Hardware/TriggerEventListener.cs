// Stand-in for the Android API: Android.Hardware.TriggerEventListener (API 18).
namespace Android.Hardware
{
    public abstract class TriggerEventListener : Java.Lang.Object
    {
        public abstract void OnTrigger(TriggerEvent e);
    }
}
