// Stand-in for the Android API: Android.Hardware.SensorEvent, one reading of a sensor.
using System.Collections.Generic;

namespace Android.Hardware
{
    public sealed class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(Sensor sensor, float[] values, long timestamp)
        {
            Sensor = sensor;
            Values = values;
            Timestamp = timestamp;
        }

        public Sensor Sensor { get; }
        public IList<float> Values { get; }
        public SensorStatus Accuracy => SensorStatus.AccuracyHigh;

        /// <summary>
        /// Nanoseconds since the phone started.
        /// </summary>
        public long Timestamp { get; }
    }
}
