namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Ozeki.Droid;
    
    using Android.Hardware;

    /// <summary>
    /// Represents an Android virtual pressure sensor device.
    /// </summary>
    [OzA_NiceTypeName("Pressure Sensor")]
    [OzA_Icon("pressure_sensor.svg", Mini16x16 = "pressure_sensor.svg")]
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_Pressure")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Desc)]
    public class OzC_AndroidSensor_Pressure : OzC_AndroidSensor_SingleValue
    {
        private const string Desc = "You can measure pressure with the built-in pressure sensor of your Android device.";

        /// <summary>
        /// Gets the type of the sensor. The value is a constans in the
        /// <see cref="OzAndroidSensorType"/> enumeration.
        /// </summary>
        /// <value>Type of the Android sensor.</value>
        public override OzAndroidSensorType SensorType
        {
            get
            {
                return OzAndroidSensorType.Pressure;
            }
        }

        /// <summary>
        /// Get the unit of the measurement.
        /// </summary>
        /// <value>The unit of the measurement.</value>
        public override string Unit
        {
            get
            {
                // Millibar, the same magnitude as hectopascal, which Android uses for pressure
                // readings.
                return "mbar";
            }
        }
    }
}
