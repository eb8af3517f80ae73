using System;
using System.Runtime.Serialization;
using Android.Hardware;

namespace Ozeki.Droid
{
	/// <summary>
	/// Connection representing the Android game rotation vector sensor.
	/// </summary>
	[OzA_NiceTypeName("Game Rotation Vector")]
	[OzA_Description(Description = "You can measure the rotation vector with the built-in sensor of your Android device.")]
	[OzA_FormHeader(DescriptionLabel = "You can measure the rotation vector with the built-in sensor of your Android device.")]
	[DataContract(Name = "OzC_AndroidSensor_GameRotationVector", Namespace = "Ozeki.Android")]
	public class OzC_AndroidSensor_GameRotationVector : OzC_AndroidSensor_AxisValue
	{
		/// <summary>
		/// Return the Sensor Type the Connection represents.
		/// </summary>
		public override OzAndroidSensorType SensorType { get { return OzAndroidSensorType.GameRotationVector; } }
	}
}
