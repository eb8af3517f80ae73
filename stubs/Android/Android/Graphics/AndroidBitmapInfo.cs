// Stand-in for the Android API: Android.Graphics.AndroidBitmapInfo (what Bitmap.GetBitmapInfo tells).
namespace Android.Graphics
{
    public struct AndroidBitmapInfo
    {
        internal AndroidBitmapInfo(Format format)
        {
            Format = format;
        }

        public Format Format { get; }
    }
}
