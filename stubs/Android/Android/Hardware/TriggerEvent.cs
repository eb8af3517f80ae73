// Stand-in for the Android API: Android.Hardware.TriggerEvent, the firing of a one-shot sensor.
namespace Android.Hardware
{
    public sealed class TriggerEvent : Java.Lang.Object
    {
        internal TriggerEvent()
        {
        }
    }
}
