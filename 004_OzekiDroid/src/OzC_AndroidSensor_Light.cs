namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Ozeki.Droid;
    
    using Android.Hardware;

    /// <summary>
    /// Represents an Android virtual light sensor device.
    /// </summary>
    [OzA_NiceTypeName("Light Sensor")]
    [OzA_Icon("sensor_light_16x16.svg", Mini16x16 = "sensor_light_16x16.svg")]
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_Light")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Desc)]
    public class OzC_AndroidSensor_Light : OzC_AndroidSensor_SingleValue
    {
        /// <summary>
        /// This text is used both as the form header label and as the type description.
        /// </summary>
        private const string Desc = "You can measure light intesity with the built-in light sensor of your Android device.";

        /// <summary>
        /// Gets the type of the sensor. The value is a constans in the
        /// <see cref="OzAndroidSensorType"/> enumeration.
        /// </summary>
        /// <value>Type of the Android sensor.</value>
        public override OzAndroidSensorType SensorType
        {
            get
            {
                return OzAndroidSensorType.Light;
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
                // Lux, the unit Android uses for ambient light readings.
                return "lx";
            }
        }
    }
}
