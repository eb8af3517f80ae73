// Stand-in for the Android API: Android.App.StartCommandResult.
namespace Android.App
{
    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
    }
}
