// Stand-in for the Android API: Android.OS.BuildVersionCodes (API levels).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        P = 28,
    }
}
