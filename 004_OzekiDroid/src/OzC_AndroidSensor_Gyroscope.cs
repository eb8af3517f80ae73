using System;
using System.Runtime.Serialization;
using Android.Hardware;

namespace Ozeki.Droid
{
	/// <summary>
	/// Connection representing the Android gyroscope sensor.
	/// </summary>
	[OzA_NiceTypeName("Gyroscope")]
	[OzA_Description(Description = Desc)]
	[OzA_FormHeader(DescriptionLabel = Desc)]
	[DataContract(Name = "OzC_AndroidSensor_Gyroscope", Namespace = "Ozeki.Android")]
	public class OzC_AndroidSensor_Gyroscope : OzC_AndroidSensor_AxisValue
	{
		/// <summary>
		/// The rate of rotation is reported around each of the three axes, in rad/s.
		/// </summary>
		private const string Desc = "You can measure the rate of device rotation with the built-in sensor of your Android device.";

		/// <summary>
		/// Return the Sensor Type the Connection represents.
		/// </summary>
		public override OzAndroidSensorType SensorType { get { return OzAndroidSensorType.Gyroscope; } }

		/// <summary>
		/// Unit of the measurement.
		/// </summary>
		public override string Unit { get { return "rad/s"; } }
	}
}
