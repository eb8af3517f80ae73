// Stand-in for the Android API: Android.Hardware.SensorDelay, the rates a listener asks for.
namespace Android.Hardware
{
    public enum SensorDelay
    {
        Fastest = 0,
        Game = 1,
        Ui = 2,
        Normal = 3
    }
}
