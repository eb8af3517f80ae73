namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Ozeki.Droid;
    
    using Android.Hardware;

    /// <summary>
    /// Represents an Android virtual significant motion sensor device.
    /// </summary>
    [OzA_NiceTypeName("Significant Motion Sensor")]
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_SignificantMotion")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Desc)]
    public class OzC_AndroidSensor_SignificantMotion : OzC_AndroidSensor_WakeUp
    {
        /// <summary>
        /// This text is used both as the form header label and as the type description.
        /// </summary>
        private const string Desc = "It triggers when an event occurs and then automatically disables itself. The sensor continues to operate "
            + "while the device is asleep and will automatically wake the device to notify when significant motion is detected. This is a wake up sensor.";

        /// <summary>
        /// Gets the type of the sensor. The value is a constans in the
        /// <see cref="OzAndroidSensorType"/> enumeration.
        /// </summary>
        /// <value>Type of the Android sensor.</value>
        public override OzAndroidSensorType SensorType
        {
            get
            {
                return OzAndroidSensorType.SignificantMotion;
            }
        }

        /// <summary>
        /// Creates a text message from the sensor event,
        /// which can be sent as SMS, E-mail or Notifications.
        /// </summary>
        /// <param name="e">Sensor event.</param>
        /// <returns>Text message.</returns>
        protected override string GetValueMessage(SensorEvent e)
        {
            // This override ignores e, which the base wake-up handler passes as null.
            return "Significant motion detected.";
        }
    }
}
