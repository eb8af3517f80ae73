// Stand-in for the Android API (Google Play services vision): Android.Gms.Vision.Frame, an image for a
// detector.
using System;
using Android.Graphics;

namespace Android.Gms.Vision
{
    public class Frame : Java.Lang.Object
    {
        Frame(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        internal Bitmap Bitmap { get; }

        public class Builder : Java.Lang.Object
        {
            Bitmap _bitmap;

            public Builder SetBitmap(Bitmap image)
            {
                _bitmap = image;
                return this;
            }

            /// <summary>
            /// Throws when no image was set.
            /// </summary>
            public Frame Build()
            {
                if (_bitmap == null)
                    throw new InvalidOperationException("Missing image data.");
                return new Frame(_bitmap);
            }
        }
    }
}
