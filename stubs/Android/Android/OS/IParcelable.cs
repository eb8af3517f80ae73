// Stand-in for the Android API: Android.OS.IParcelable, a value that can travel in an intent or bundle.
namespace Android.OS
{
    public interface IParcelable
    {
    }
}
