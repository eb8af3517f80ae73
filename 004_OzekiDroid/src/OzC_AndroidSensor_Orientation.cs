namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Ozeki.Droid;
    
    using Android.Hardware;

    /// <summary>
    /// Represents an Android virtual orientation sensor device.
    /// </summary>
    [OzA_NiceTypeName("Orientation Sensor")]
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_Orientation")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Desc)]
    public class OzC_AndroidSensor_Orientation : OzC_AndroidSensor_AxisValue
    {
        private const string Desc = "You can measure the device orientation with the built-in sensor of your Android device.";

        /// <summary>
        /// The device name is derived from the given type through the shared name maker.
        /// </summary>
        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        /// <summary>
        /// Gets the type of the sensor. The value is a constans in the
        /// <see cref="OzAndroidSensorType"/> enumeration.
        /// </summary>
        /// <value>Type of the Android sensor.</value>
        public override OzAndroidSensorType SensorType
        {
            get
            {
                return OzAndroidSensorType.Orientation;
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
                return "°";
            }
        }

        /// <summary>
        /// Sets the value according to the sensor reports.
        /// </summary>
        /// <param name="e">Sensor report.</param>
        protected override void UpdateValue(SensorEvent e)
        {
            // The axes are remapped: X takes Values[1], Y takes Values[2] and Z takes Values[0].
            // For values {90, 10, -5}, X is "10", Y is "-5" and Z is "90". Each backing field is
            // compared first, so a setter runs only when its text changes.
            if (this._xvalue != e.Values[1].ToString())
            {
                this.XValue = e.Values[1].ToString();
            }
            if (this._yvalue != e.Values[2].ToString())
            {
                this.YValue = e.Values[2].ToString();
            }
            if (this._zvalue != e.Values[0].ToString())
            {
                this.ZValue = e.Values[0].ToString();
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
            // This keeps the same axis mapping as UpdateValue, so the message matches the display.
            // For {90, 10, -5} the result is "X=10°;Y=-5°;Z=90°;".
            return "X=" + e.Values[1].ToString() + this.Unit + ";Y="
                + e.Values[2].ToString() + this.Unit + ";Z="
                + e.Values[0].ToString() + this.Unit + ";";
        }
    }
}
