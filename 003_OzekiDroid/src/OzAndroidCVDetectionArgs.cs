using System;
using Android.Graphics;

namespace Ozeki.Droid
{
    /// <summary>
    /// A detection: the frame it was made on and the object found (null when the detection says what
    /// it found otherwise).
    /// </summary>
    public class OzAndroidCVDetectionArgs : EventArgs
    {
        public Bitmap Frame { get; private set; }
        public IOzAndroidDrawableObject DetectedObject { get; private set; }

        public OzAndroidCVDetectionArgs(Bitmap frame, IOzAndroidDrawableObject detectedObject)
        {
            Frame = frame;
            DetectedObject = detectedObject;
        }
    }
}
