using System.Runtime.Serialization;

namespace Ozeki.Droid
{
	/// <summary>
	/// Connection representing the Android sensors with axis values.
	/// </summary>
	[DataContract(Name = "OzC_AndroidSensor_AxisValue", Namespace = "Ozeki.Android")]
	public class OzC_AndroidSensor_AxisValue : OzC_AndroidSensor
	{
		protected string _xvalue;
		protected string _yvalue;
		protected string _zvalue;

		/// <summary>
		/// Updates the value of the property got from android device.
		/// </summary>
		/// <param name="e">The event of sensor.</param>
		protected override void UpdateValue(Android.Hardware.SensorEvent e)
		{
			// Values are compared as strings, so change notifications fire only for axes whose
			// text actually changed.
			if (_xvalue != e.Values[0].ToString())
				this.XValue = e.Values[0].ToString();
			if (_yvalue != e.Values[1].ToString())
				this.YValue = e.Values[1].ToString();
			if (_zvalue != e.Values[2].ToString())
				this.ZValue = e.Values[2].ToString();
		}

		/// <summary>
		/// Gets the value description message.
		/// </summary>
		/// <returns>The value message.</returns>
		/// <param name="e">The event of sensor.</param>
		protected override string GetValueMessage(Android.Hardware.SensorEvent e)
		{
			// For example 0.1, 9.8 and 0.2 give "X=0.1m/s²;Y=9.8m/s²;Z=0.2m/s²;". This assumes at
			// least three values in each event.
			return "X=" + e.Values[0].ToString() + Unit + ";Y=" + e.Values[1].ToString() + Unit + ";Z=" + e.Values[2].ToString() + Unit + ";";
		}

		#region Details
		/// <summary>
		/// X measurement.
		/// </summary>
		/// <value>The X value.</value>
		[OzA_Details_ControlTable("XValue", typeof(OzGPC_Label), "Measurement", Label = "X")]
		public string XValue
		{
			// The unit is appended on read only, so _xvalue keeps the raw number that UpdateValue
			// compares against.
			get { return _xvalue + " " + this.Unit; }
			set
			{
				_xvalue = value;
				CallOnPropertyChanged("XValue");
			}
		}

		/// <summary>
		/// Y measurement.
		/// </summary>
		/// <value>The Y value.</value>
		[OzA_Details_ControlTable("YValue", typeof(OzGPC_Label), "Measurement", Label = "Y")]
		public string YValue
		{
			get { return _yvalue + " " + this.Unit; }
			set
			{
				_yvalue = value;
				CallOnPropertyChanged("YValue");
				}
		}

		/// <summary>
		/// Z measurement.
		/// </summary>
		/// <value>The Z value.</value>
		[OzA_Details_ControlTable("ZValue", typeof(OzGPC_Label), "Measurement", Label = "Z")]
		public string ZValue
		{
			get { return _zvalue + " " + this.Unit; }
			set
			{
				_zvalue = value;
				CallOnPropertyChanged("ZValue");
			}
		}
		#endregion
	}
}
