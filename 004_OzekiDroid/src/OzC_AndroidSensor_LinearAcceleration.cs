using System;
using System.Runtime.Serialization;
using Android.Hardware;

namespace Ozeki.Droid
{
	/// <summary>
	/// Connection representing the Android linear acceleration sensor.
	/// </summary>
	[OzA_NiceTypeName("Linear Acceleration Sensor")]
	[OzA_Description(Description = Desc)]
	[OzA_FormHeader(DescriptionLabel = Desc)]
	[DataContract(Name = "OzC_AndroidSensor_LinearAcceleration", Namespace = "Ozeki.Android")]
	public class OzC_AndroidSensor_LinearAcceleration : OzC_AndroidSensor_AxisValue
	{
		/// <summary>
		/// Reported in m/s² with gravity removed, unlike the accelerometer, which includes it.
		/// </summary>
		private const string Desc = @"You can measure the acceleration force (excluding gravity) with the built-in sensor of your Android device.";
		
		/// <summary>
		/// Return the Sensor Type the Connection represents.
		/// </summary>
		public override OzAndroidSensorType SensorType { get { return OzAndroidSensorType.LinearAcceleration; } }

		/// <summary>
		/// Unit of the measurement.
		/// </summary>
		public override string Unit { get { return "m/s²"; } }
	}
}
