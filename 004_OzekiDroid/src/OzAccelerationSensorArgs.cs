using Android.Hardware;
using System;

namespace Ozeki.Droid
{
    /// <summary>
    /// A class that can transmit information regarding the acceleration of an Android device.
    /// </summary>
    public class OzAccelerationSensorArgs : EventArgs
    {
        /// <summary>
        /// Smoothed change of the acceleration magnitude, not the raw reading; it can be negative
        /// when movement slows.
        /// </summary>
        public double Acceleration { get; private set; }

        public SensorStatus Accuracy { get; private set; }

        public long Timestamp { get; private set; }

        /// <summary>
        /// Values are stored as given; no range checks are made.
        /// </summary>
        public OzAccelerationSensorArgs(double acceleration, SensorStatus accuracy, long timestamp)
        {
            this.Acceleration = acceleration;
            this.Accuracy = accuracy;
            this.Timestamp = timestamp;
        }
    }
}
