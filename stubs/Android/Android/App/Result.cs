// Stand-in for the Android API: Android.App.Result (Activity.RESULT_* codes, also the result codes
// of broadcasts).
namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }
}
