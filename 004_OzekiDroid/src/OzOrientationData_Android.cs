using Android.Hardware;

namespace Ozeki.Droid
{
    /// <summary>
    /// An Android specific class that is derived from the
    /// OrientationData class and can hold all data that belongs
    /// to the Orientation and Acceleration events on the mobile device.
    /// </summary>
    public class OzOrientationData_Android : OzOrientationData
    {
        /// <summary>
        /// The status of the sensor.
        /// </summary>
        public SensorStatus Accuracy { get; private set; }

        /// <summary>
        /// Copied from the sensor event, so it uses the platform's event time base rather than
        /// wall-clock time.
        /// </summary>
        public long Timestamp { get; private set; }

        public OzOrientationData_Android()
            : base() { }

        public OzOrientationData_Android(double azimuth, double pitch, double roll, SensorStatus accuracy, long timestamp)
        : base(azimuth, pitch, roll)
        {
            this.Accuracy = accuracy;
            this.Timestamp = timestamp;
        }
    }
}
