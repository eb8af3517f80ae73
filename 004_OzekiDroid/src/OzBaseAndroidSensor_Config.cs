using System;
using System.Runtime.Serialization;
using Android.Hardware;
using System.ComponentModel;
using Ozeki;

namespace Ozeki.Droid
{
	/// <summary>
	/// Android sensor's Configuration.
	/// </summary>
	[OzA_FormHeader(DescriptionLabel = "Configure the sensor device")]
	[DataContract(Name = "OzBaseAndroidSensor_Config", Namespace = "Ozeki.Android")]
	public class OzBaseAndroidSensor_Config : OzConf_BaseSensorMessage
	{
		/// <summary>
		/// Defaults to Normal in the constructor; the setter raises a change notification only when
		/// the value really changes.
		/// </summary>
		private Ozeki.Droid.OzAndroidSensorDelay _delay;
		/// <summary>
		/// Measurement Delay Type for Android Sensors.
		/// </summary>
		/// <value>Measuring Delay Type.</value>
		[DataMember]
		[OzA_Form("Delay", Label = "Measuring Delay", GroupBox = "Measurement", TabPage = "General",
			Description =
				"You can specify the measurement delay type, depending on your needs you might want to receive the measured values instantaneously, " +
				"or slow periodical checks might be enough for you."
			)]
		public OzAndroidSensorDelay Delay
		{
			get { return _delay; }
			set
			{
				if (_delay != value)
				{
					_delay = value;
					CallOnPropertyChanged("Delay");
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public OzBaseAndroidSensor_Config()
		{
			_delay = OzAndroidSensorDelay.Normal;
		}
	}
}
