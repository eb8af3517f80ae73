using System;
using System.Runtime.Serialization;
using Android.Hardware;

namespace Ozeki.Droid
{
	/// <summary>
	/// Connection representing the Android gravity sensor.
	/// </summary>
	[OzA_NiceTypeName("Gravity Sensor")]
	[OzA_Description(Description = Desc)]
	[OzA_FormHeader(DescriptionLabel = Desc)]
	[DataContract(Name = "OzC_AndroidSensor_Gravity", Namespace = "Ozeki.Android")]
	public class OzC_AndroidSensor_Gravity : OzC_AndroidSensor_AxisValue
	{
		/// <summary>
		/// Gravity is reported per axis in m/s², like the accelerometer but with gravity alone.
		/// </summary>
		private const string Desc = @"You can measure the force of gravity with the built-in sensor of your Android device.";

		/// <summary>
		/// Return the Sensor Type the Connection represents.
		/// </summary>
		public override OzAndroidSensorType SensorType { get { return OzAndroidSensorType.Gravity; } }

		/// <summary>
		/// Unit of the measurement.
		/// </summary>
		public override string Unit { get { return "m/s²"; } }
	}
}
