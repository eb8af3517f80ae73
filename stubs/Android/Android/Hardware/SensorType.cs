// Stand-in for the Android API: Android.Hardware.SensorType, the sensor type constants.
namespace Android.Hardware
{
    /// <summary>
    /// Types from 21 on, such as HeartRate, are absent here, though Android defines them.
    /// </summary>
    public enum SensorType
    {
        All = -1,
        Accelerometer = 1,
        MagneticField = 2,
        Orientation = 3,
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
        MagneticFieldUncalibrated = 14,
        GameRotationVector = 15,
        GyroscopeUncalibrated = 16,
        SignificantMotion = 17,
        StepDetector = 18,
        StepCounter = 19,
        GeomagneticRotationVector = 20,
        DevicePrivateBase = 65536
    }
}
