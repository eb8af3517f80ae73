// Stand-in for the Android API: Android.Content.PM.ScreenOrientation.
namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}
