namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Ozeki.Droid;
    
    using Android.Hardware;

    /// <summary>
    /// Represents an Android virtual temperature sensor device.
    /// </summary>
    [OzA_NiceTypeName("Android Temperature Sensor")]
    [OzA_Icon("TemperatureControllerTypeIcon.svg", Mini16x16 = "TemperatureControllerTypeIcon.svg")]
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_Temperature")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Desc)]
    public class OzC_AndroidSensor_Temperature : OzC_AndroidSensor_SingleValue
    {
        private const string Desc = "You can measure the temperature with the built-in sensor of your Android device.";

        /// <summary>
        /// Gets the type of the sensor. The value is a constans in the
        /// <see cref="OzAndroidSensorType"/> enumeration.
        /// </summary>
        /// <value>Type of the Android sensor.</value>
        public override OzAndroidSensorType SensorType
        {
            get
            {
                return OzAndroidSensorType.Temperature;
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
                // Degrees Celsius is also used by the ambient temperature device.
                return "°C";
            }
        }
    }
}
