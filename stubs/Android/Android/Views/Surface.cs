// Stand-in for the Android API: Android.Views.Surface, here only an ImageReader's input that the camera
// draws its frames into.
namespace Android.Views
{
    public class Surface : Java.Lang.Object
    {
        internal Surface(Android.Media.ImageReader reader)
        {
            Reader = reader;
        }

        internal Android.Media.ImageReader Reader { get; }
    }
}
