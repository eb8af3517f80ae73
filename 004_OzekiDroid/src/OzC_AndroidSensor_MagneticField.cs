namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Ozeki.Droid;
    
    using Android.Hardware;

    /// <summary>
    /// Represents an Android virtual magnetic field sensor device.
    /// </summary>
    [OzA_NiceTypeName("Magnetic Sensor")]
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_MagneticField")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Desc)]
    public class OzC_AndroidSensor_MagneticField : OzC_AndroidSensor_AxisValue
    {
        /// <summary>
        /// This text is used both as the form header label and as the type description, so a change
        /// here shows in both places.
        /// </summary>
        private const string Desc = "You can measure the strength of the sorrounding magnetic field with the built-in sensor of your Android device.";

        /// <summary>
        /// Gets the type of the sensor. The value is a constans in the
        /// <see cref="OzAndroidSensorType"/> enumeration.
        /// </summary>
        /// <value>Type of the Android sensor.</value>
        public override OzAndroidSensorType SensorType
        {
            get
            {
                // The device binds to the Android magnetic field sensor through this enumeration
                // value.
                return OzAndroidSensorType.MagneticField;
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
                // Micro tesla, the unit Android uses for magnetic field readings.
                return "µT";
            }
        }
    }
}
