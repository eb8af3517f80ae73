// Stand-in for the Android API: Android.Graphics.ImageFormatType, the image formats of a camera stream.
namespace Android.Graphics
{
    public enum ImageFormatType
    {
        Yuv420888 = 35,
    }
}
