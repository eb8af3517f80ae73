// Stand-in for the Android API: Android.Renderscripts.AllocationUsage.
namespace Android.Renderscripts
{
    public enum AllocationUsage
    {
        Script = 1,
    }
}
