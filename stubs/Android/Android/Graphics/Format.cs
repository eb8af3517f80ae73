// Stand-in for the Android API: Android.Graphics.Format (pixel formats).
namespace Android.Graphics
{
    public enum Format
    {
        Rgba8888 = 1,
        Rgb888 = 3,
        Rgb565 = 4,
        Rgba5551 = 6,
    }
}
