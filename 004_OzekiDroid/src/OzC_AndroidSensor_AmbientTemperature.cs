namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Android.Hardware;
    using OzD = Ozeki.Droid;

    /// <summary>
    /// Represents an Android virtual ambient temperature sensor device.
    /// </summary>
    [OzA_NiceTypeName("Android Ambient Temperature Sensor")]
    [OzA_Icon("TemperatureControllerTypeIcon.svg", Mini16x16 = "TemperatureControllerTypeIcon.svg")]
    [DataContract(Namespace = OzD.OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_AmbientTemperature")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Desc)]
    public class OzC_AndroidSensor_AmbientTemperature : OzC_AndroidSensor_SingleValue
    {
        private const string Desc = "You can measure the ambient temperature with the built-in temperature sensor of your Android device.";

        /// <summary>
        /// Gets the type of the sensor. The value is a constans in the
        /// <see cref="OzAndroidSensorType"/> enumeration.
        /// </summary>
        /// <value>Type of the Android sensor.</value>
        public override OzD.OzAndroidSensorType SensorType
        {
            get
            {
                return OzD.OzAndroidSensorType.AmbientTemperature;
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
                // Degrees Celsius, the unit Android uses for ambient temperature readings.
                return "°C";
            }
        }
    }
}
