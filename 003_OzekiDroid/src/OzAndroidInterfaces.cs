/*
 * Contracts for objects that can draw themselves onto a bitmap and for processers that map a
 * bitmap to a bitmap.
 */
using Android.Graphics;
using Ozeki.Vision;

namespace Ozeki.Droid
{
    public interface IOzAndroidDrawableObject
    {
        Bitmap Draw(Bitmap bitmap);
        string ToString();
    }

    public interface IOzAndroidImageProcesser : IImageProcesserWrapper
    {
        Bitmap Process(Bitmap bitmap);
    }
}
