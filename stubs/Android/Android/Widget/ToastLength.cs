// Stand-in for the Android API: Android.Widget.ToastLength.
namespace Android.Widget
{
    public enum ToastLength
    {
        Long = 1,
    }
}
