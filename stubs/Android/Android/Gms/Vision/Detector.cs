// Stand-in for the Android API (Google Play services vision): Android.Gms.Vision.Detector, the base of
// the detectors.
using Android.Util;

namespace Android.Gms.Vision
{
    public abstract class Detector : Java.Lang.Object
    {
        /// <summary>
        /// What the detector finds on the frame, by id.
        /// </summary>
        public abstract SparseArray Detect(Frame frame);
    }
}
