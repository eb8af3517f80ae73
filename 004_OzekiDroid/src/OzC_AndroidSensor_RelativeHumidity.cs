namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Ozeki.Droid;
    
    using Android.Hardware;

    /// <summary>
    /// Represents an Android virtual relative humidity sensor device.
    /// </summary>
    [OzA_NiceTypeName("Android Relative Humidity Sensor")]
    [OzA_Icon("humidity_sensor.svg", Mini16x16 = "humidity_sensor_16x16.svg")]
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_RelativeHumidity")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Desc)]
    public class OzC_AndroidSensor_RelativeHumidity : OzC_AndroidSensor_SingleValue
    {
        private const string Desc = "You can measure the relative humidity of the air with the built-in humidity sensor of your Android device.";

        /// <summary>
        /// Gets the type of the sensor. The value is a constans in the
        /// <see cref="OzAndroidSensorType"/> enumeration.
        /// </summary>
        /// <value>Type of the Android sensor.</value>
        public override OzAndroidSensorType SensorType
        {
            get
            {
                return OzAndroidSensorType.RelativeHumidity;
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
                // Relative humidity is given as a percentage of saturation.
                return "%";
            }
        }
    }
}
