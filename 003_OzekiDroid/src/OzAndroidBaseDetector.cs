using System;
using Android.Graphics;

namespace Ozeki.Droid
{
    /// <summary>
    /// Base of the detectors that image processer handlers run. Each frame's detector gets a mutable
    /// copy of the bitmap, which it may draw on, hand on with its events or recycle; the handler goes on
    /// with the bitmap itself.
    /// </summary>
    public abstract class OzAndroidBaseDetector : IOzAndroidImageProcesser, IDisposable
    {
        public Bitmap Process(Bitmap bitmap)
        {
            if (bitmap != null)
                ProcessBitmap(bitmap.Copy(bitmap.GetConfig(), true));
            return bitmap;
        }

        protected abstract void ProcessBitmap(Bitmap bitmap);

        public virtual void Dispose()
        {
        }
    }
}
