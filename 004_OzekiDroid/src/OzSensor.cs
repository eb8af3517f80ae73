namespace Ozeki.Droid
{
    /// <summary>
    /// Report the accuracy status of the sensor.
    /// </summary>
    public enum OzAndroidSensorStatus
    {
        /// <summary>
        /// The sensor has no contact (e.g.: when put into the pocket or into a bag).
        /// </summary>
        [OzA_NiceTypeName("No contact")]
        NoContact = -1,

        /// <summary>
        /// <para>The sensor is unreliable.</para>
        /// <para>-The returned values are unreliable and all measurements have to be discarded. The device needs to be calibrated in this mode.</para>
        /// </summary>
        [OzA_NiceTypeName("Unreliable")]
        Unreliable = 0,

        /// <summary>
        /// <para>There is a low accuracy.</para>
        /// <para>-Accuracy is low. All measurements should be discarded.</para>
        /// </summary>
        [OzA_NiceTypeName("Low")]
        AccuracyLow = 1, 

        /// <summary>
        /// <para>There is a medium accuracy.</para>
        /// <para>-Accuracy is medium.</para>
        /// <para>-Magnetic and/or other sources of noise are present. The device could still need to be calibrated, but all measurements can be used.</para>
        /// </summary>
        [OzA_NiceTypeName("Medium")]
        AccuracyMedium = 2,

        /// <summary>
        /// <para>There is a high accuracy.</para>
        /// <para>-Accuracy is high.</para>
        /// <para>-No magnetic or other noise source has been detected. The sensor is calibrated and all measurements can be used.</para>
        /// </summary>
        [OzA_NiceTypeName("High")]
        AccuracyHigh = 3
    }

    /// <summary>
    /// Determines how faster or slow the mobile device detects orientation and acceleration change.
    /// </summary>
    public enum OzAndroidSensorDelay
    {
        /// <summary>
        /// <para>As fast as possible.</para>
        /// <para>The delay is sub-optimal for animations but useful for detecting quickly the user's movements.</para>
        /// </summary>
        Fastest = 0,

        /// <summary>
        /// <para>Rate suitable for games. Gets the sensors in real-time.</para>
        /// <para>Useful for augmented reality games.</para>
        /// </summary>
        Game = 1,

        /// <summary>
        /// <para>Rate suitable for the user interface.</para>
        /// <para>Useful for detecting switch between orientation modes.</para>
        /// </summary>
        Ui = 2,

        /// <summary>
        /// <para>Regular delay, suitable if you do not require high precision.</para>
        /// </summary>
        Normal = 3
    }

    /// <summary>
    /// Values match the numeric sensor type constants of the Android platform, so a cast from the
    /// platform type keeps its meaning.
    /// </summary>
    public enum OzAndroidSensorType
    {
        /// <summary>
        /// Chosen outside the platform range so a type with no mapping cannot collide with a real
        /// sensor constant.
        /// </summary>
        Unknown = -111,

        /// <summary>
        /// A constant describing an accelerometer sensor type. 
        /// </summary>
        Accelerometer = 1,

        /// <summary>
        /// A constant describing a magnetic field sensor type.
        /// </summary>
        MagneticField = 2,

        /// <summary>
        /// A constant describing an orientation sensor type.
        /// 
        /// <para>This constant was deprecated in API level 8.</para>
        /// <para>While this constant still works in API level &gt;= 8, it's strongly recommended to use SensorManager.GetRotationMatrix and SensorManager.GetOrientation to compute these values instead.</para>
        /// </summary>
        Orientation = 3,
        /// <summary>
        /// The members below keep the platform numbering, which has gaps; do not renumber them, or
        /// casts will map to the wrong sensor.
        /// </summary>
        Gyroscope = 4,
        Light = 5,
        Pressure = 6,
        Temperature = 7,
        Proximity = 8,
        Gravity = 9,
        LinearAcceleration = 10,
        RotationVector = 11,
        RelativeHumidity = 12,
        AmbientTemperature = 13,
        GameRotationVector = 15,
        SignificantMotion = 17,
        StepDetector = 18,
        StepCounter = 19,
        GeomagneticRotationVector = 20,
        HeartRate = 21,
        Pose6dof = 28,
        StationaryDetect = 29,
        MotionDetect = 30,
        HeartBeat = 31
    }
}
