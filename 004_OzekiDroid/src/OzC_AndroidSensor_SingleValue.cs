namespace Ozeki.Droid
{
    using System;
    using System.Runtime.Serialization;

    using Android.Hardware;

    /// <summary>
    /// A variation of the <see cref="OzC_AndroidSensor"/>. It displays
    /// the sensor measurment in a text message in a label. Derive from this class
    /// to receive this feature. You can create your own sensor device by
    /// deriving from this class. Add the appropriate DataContractAttribute attribute and value
    /// and you can add this sensor as a custom device to Ozeki Phone SMS Gateway.
    /// </summary>
    [DataContract(Namespace = OzC_Android.BaseNamespace, Name = "OzC_AndroidSensor_SingleValue")]
    public class OzC_AndroidSensor_SingleValue : OzC_AndroidSensor
    {
        private string _value;

        /// <summary>
        /// Sets the value according to the sensor reports.
        /// </summary>
        /// <param name="e">Sensor report.</param>
        protected override void UpdateValue(SensorEvent e)
        {
            // GetValue is virtual, so a derived class can show text here that differs from the
            // notification message.
            string value = this.GetValue(e);
            if (this.Value != value)
            {
                this.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the text message which will be displayed
        /// on the GUI. Default value is <c>NA</c>.
        /// </summary>
        /// <value>
        /// Text message with the value of the sensor.
        /// </value>
        [OzA_Details_ControlTable(Name = "Value", Label = "Value", Section = "Measurement", Type = typeof(OzGPC_Label))]
        public string Value
        {
            get
            {
                // A null value is shown as "NA" until the first event arrives.
                return this._value ?? "NA";
            }
            set
            {
                this._value = value;
                this.CallOnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Gets the text message of the measurement. Define this method in the derived
        /// classes to incude the value from the sensor event.
        /// </summary>
        /// <returns>
        /// String with the measurement value.
        /// </returns>
        /// <param name="e">Sensor event.</param>
        public virtual string GetValue(SensorEvent e)
        {
            // By default the displayed text and the notification text are the same.
            return this.GetValueMessage(e);
        }

        /// <summary>
        /// Creates a text message from the sensor event,
        /// which can be sent as SMS, E-mail or Notifications.
        /// </summary>
        /// <param name="e">Sensor event.</param>
        /// <returns>Text message.</returns>
        protected override string GetValueMessage(SensorEvent e)
        {
            // A reading of 120.5 with unit "lx" gives "120.5 lx". An empty unit still leaves the
            // trailing space.
            return e.Values[0].ToString() + " " + this.Unit;
        }
    }
}
