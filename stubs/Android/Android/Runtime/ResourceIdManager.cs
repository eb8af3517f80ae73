// Stand-in for the Android API: Android.Runtime.ResourceIdManager; the ids here are constants already.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
