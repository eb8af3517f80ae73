// Stand-in for the Android API: Android.Content.PM.Permission (grant results).
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
