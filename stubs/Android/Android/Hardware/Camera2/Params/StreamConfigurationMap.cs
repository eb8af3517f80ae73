// Stand-in for the Android API: Android.Hardware.Camera2.Params.StreamConfigurationMap, the sizes and
// frame durations a camera streams (Android.Runtime.CameraPicture).
using Android.Runtime;
using Android.Util;

namespace Android.Hardware.Camera2.Params
{
    public sealed class StreamConfigurationMap : Java.Lang.Object
    {
        internal StreamConfigurationMap()
        {
        }

        public Size[] GetOutputSizes(int format)
        {
            return (Size[])CameraPicture.Sizes.Clone();
        }

        /// <summary>
        /// Nanoseconds between two frames at the fastest rate.
        /// </summary>
        public long GetOutputMinFrameDuration(int format, Size size)
        {
            return 1000000000L / CameraPicture.FrameRate;
        }
    }
}
