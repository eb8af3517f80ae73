// Stand-in for the Android API: Android.OS.BatteryProperty, the BatteryManager property ids.
namespace Android.OS
{
    public enum BatteryProperty
    {
        ChargeCounter = 1,
        CurrentNow = 2,
        CurrentAverage = 3,
        Capacity = 4,
        EnergyCounter = 5
    }
}
