namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Ozeki.Droid;
    
    using Android.Hardware;

    /// <summary>
    /// Represents an Android virtual proximity sensor device.
    /// </summary>
    [OzA_NiceTypeName("Proximity Sensor")]
    [OzA_Icon("proximity_sensor.svg", Mini16x16 = "proximity_sensor_16x16.svg")]
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_Proximity")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Desc)]
    public class OzC_AndroidSensor_Proximity : OzC_AndroidSensor_SingleValue
    {
        private const string Desc = "You can measure proximity with the built-in proximity sensor of your Android device.";

        /// <summary>
        /// Gets the type of the sensor. The value is a constans in the
        /// <see cref="OzAndroidSensorType"/> enumeration.
        /// </summary>
        /// <value>Type of the Android sensor.</value>
        public override OzAndroidSensorType SensorType
        {
            get
            {
                return OzAndroidSensorType.Proximity;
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
                // Centimetres. Some proximity sensors report only a near or far value in this
                // unit.
                return "cm";
            }
        }
    }
}
