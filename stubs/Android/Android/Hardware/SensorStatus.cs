// Stand-in for the Android API: Android.Hardware.SensorStatus, the accuracy of a reading.
namespace Android.Hardware
{
    public enum SensorStatus
    {
        NoContact = -1,
        Unreliable = 0,
        AccuracyLow = 1,
        AccuracyMedium = 2,
        AccuracyHigh = 3
    }
}
