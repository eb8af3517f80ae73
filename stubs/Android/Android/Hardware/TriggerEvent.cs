// Stand-in for the Android API: Android.Hardware.TriggerEvent, the firing of a one-shot sensor.
using System.Collections.Generic;

namespace Android.Hardware
{
    public sealed class TriggerEvent : Java.Lang.Object
    {
        internal TriggerEvent(Sensor sensor, float[] values, long timestamp)
        {
            Sensor = sensor;
            Values = values;
            Timestamp = timestamp;
        }

        public Sensor Sensor { get; }
        public IList<float> Values { get; }
        public long Timestamp { get; }
    }
}
