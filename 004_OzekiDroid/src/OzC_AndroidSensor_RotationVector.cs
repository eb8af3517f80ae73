namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Ozeki.Droid;
    
    using Android.Hardware;

    /// <summary>
    /// Represents an Android virtual rotation vector sensor device.
    /// </summary>
    [OzA_NiceTypeName("Rotation Vector")]
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_RotationVector")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Desc)]
    public class OzC_AndroidSensor_RotationVector : OzC_AndroidSensor_AxisValue
    {
        public const string Desc = "You can measure the rotation vector with the built-in sensor of your Android device.";

        private string _scalarValue;

        /// <summary>
        /// Gets the type of the sensor. The value is a constans in the
        /// <see cref="OzAndroidSensorType"/> enumeration.
        /// </summary>
        /// <value>Type of the Android sensor.</value>
        public override OzAndroidSensorType SensorType
        {
            get
            {
                return OzAndroidSensorType.RotationVector;
            }
        }

        /// <summary>
        /// Sets the value according to the sensor reports.
        /// </summary>
        /// <param name="e">Sensor report.</param>
        protected override void UpdateValue(SensorEvent e)
        {
            // The base fills the three axis values first, and this override adds only the fourth
            // element.
            base.UpdateValue(e);
            // This needs an event with at least four values. A shorter Values array throws
            // IndexOutOfRangeException here.
            if (this._scalarValue != e.Values[3].ToString())
            {
                this.ScalarValue = e.Values[3].ToString();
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
            // The scalar is appended without a unit. For a scalar of 0.5 the message ends in
            // "Scalar=0.5;".
            return base.GetValueMessage(e)+"Scalar="+e.Values[3].ToString()+";";
        }

        /// <summary>
        /// The scalar value of the quaternion vector.
        /// </summary>
        /// <value>The scalar value.</value>
        [OzA_Details_ControlTable(Name = "ScalarValue", Label = "Scalar", Section = "Measurement", Type = typeof(OzGPC_Label), Order = 1)]
        public string ScalarValue
        {
            get
            {
                return this._scalarValue;
            }
            set
            {
                // The setter always raises the change notification, so callers compare before
                // assigning to avoid redundant updates.
                this._scalarValue = value;
                this.CallOnPropertyChanged("ScalarValue");
            }
        }
    }
}
