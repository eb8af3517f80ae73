using System;
using System.Runtime.Serialization;
using Android.Hardware;

namespace Ozeki.Droid
{
	/// <summary>
	/// Connection representing the Android geomagnetic rotation vector sensor.
	/// </summary>
	[OzA_NiceTypeName("Geomagnetic Rotation Vector")]
	[OzA_Description(Description = "You can measure the rotation vector with the built-in sensor of your Android device.")]
	[OzA_FormHeader(DescriptionLabel = "You can measure the rotation vector with the built-in sensor of your Android device.")]
	[DataContract(Name = "OzC_AndroidSensor_GeomagneticRotationVector", Namespace = "Ozeki.Android")]
	public class OzC_AndroidSensor_GeomagneticRotationVector : OzC_AndroidSensor_AxisValue
	{
		/// <summary>
		/// Return the Sensor Type the Connection represents.
		/// </summary>
		public override OzAndroidSensorType SensorType { get { return OzAndroidSensorType.GeomagneticRotationVector; } }
	}
}
