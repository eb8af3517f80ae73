// Stand-in for the Android API: Android.Content.FileCreationMode.
namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }
}
