using System;
using System.Runtime.Serialization;
using Android.Hardware;

namespace Ozeki.Droid
{
	/// <summary>
	/// Connection representing the Android accelerometer sensor.
	/// </summary>
	[OzA_NiceTypeName("Accelerometer")]
	[OzA_Description(Description = Desc)]
	[OzA_FormHeader(DescriptionLabel = Desc)]
	[DataContract(Name = "OzC_AndroidSensor_Accelerometer", Namespace = "Ozeki.Android")]
	public class OzC_AndroidSensor_Accelerometer : OzC_AndroidSensor_AxisValue
	{
		/// <summary>
		/// Reports three axis values, including gravity, in m/s².
		/// </summary>
		private const string Desc = @"You can measure the acceleration force (including gravity) with the built-in sensor of your Android device.";
		/// <summary>
		/// Return the Sensor Type the Connection represents.
		/// </summary>
		public override OzAndroidSensorType SensorType { get { return OzAndroidSensorType.Accelerometer; } }

		/// <summary>
		/// Unit of the measurement.
		/// </summary>
		public override string Unit { get { return "m/s²"; } }
	}
}
