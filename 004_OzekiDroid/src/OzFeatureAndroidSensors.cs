/*
 * Provides the process-wide Android sensors feature: a lazily created singleton, access to the
 * system SensorManager, and a mapping from the sensors the device reports to the connection
 * classes that represent them. When the feature starts, DoStart walks that mapping and adds a
 * connection of each mapped class the connection manager does not already hold, with startup
 * connection turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Hardware;
using Android.Widget;

namespace Ozeki.Droid
{
	/// <summary>
	/// Representing a feature of Ozeki, which controls the behaviors of Android Sensors.
	/// </summary>
	[OzA_NiceTypeName("Android Sensors")]
	public class OzFeatureAndroidSensors : OzFeature
	{
		private static OzFeatureAndroidSensors _instance;
		private static object _sync = new object();

		/// <summary>
		/// Servicing instance of the feature.
		/// </summary>
		/// <value>The instance of the feature.</value>
		public static OzFeatureAndroidSensors Instance
		{
			get
			{
				// Fast path without locking; the second check inside the lock stops two threads
				// that both saw null from creating two instances.
				if (_instance != null)
				{
					return _instance;
				}
				lock (_sync)
				{
					if (_instance != null)
						return _instance;
					_instance = new OzFeatureAndroidSensors();
					return _instance;
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.Droid.OzFeatureAndroidSensors"/> class.
		/// </summary>
		protected OzFeatureAndroidSensors()
		{
		}

		/// <summary>
		/// Gets the SensorManager.
		/// </summary>
		/// <returns>The SensorManager.</returns>
		public static SensorManager GetSensorManager()
		{
			// Fetched from the framework's Android context on each call rather than cached.
			return (SensorManager)OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Android.Content.Context.SensorService);
		}

		/// <summary>
		/// Return all the Android Sensors implemented in Ozeki.
		/// </summary>
		/// <returns>The supported sensors.</returns>
		public List<Type> GetSupportedSensors()
		{
			// A device can report several sensors of one type, in which case the same connection
			// class is added once per such sensor.
			IList<Sensor> sensors = GetSensorManager().GetSensorList(SensorType.All);
			List<Type> resultList = new List<Type>();
			foreach (Sensor sensor in sensors)
			{
				switch (sensor.Type)
				{
					case SensorType.Accelerometer:
						resultList.Add(typeof(OzC_AndroidSensor_Accelerometer));
						break;				
					case SensorType.MagneticField:
						resultList.Add(typeof(OzC_AndroidSensor_MagneticField));
						break;
					case SensorType.Orientation:
						resultList.Add(typeof(OzC_AndroidSensor_Orientation));
						break;
					case SensorType.Gyroscope:
						resultList.Add(typeof(OzC_AndroidSensor_Gyroscope));
						break;
					case SensorType.Light:
						resultList.Add(typeof(OzC_AndroidSensor_Light));
						break;
					case SensorType.Pressure:
						resultList.Add(typeof(OzC_AndroidSensor_Pressure));
						break;
					case SensorType.Temperature:
						resultList.Add(typeof(OzC_AndroidSensor_Temperature));
						break;
					case SensorType.Proximity:
						resultList.Add(typeof(OzC_AndroidSensor_Proximity));
						break;
					case SensorType.Gravity:
						resultList.Add(typeof(OzC_AndroidSensor_Gravity));
						break;
					case SensorType.LinearAcceleration:
						resultList.Add(typeof(OzC_AndroidSensor_LinearAcceleration));
						break;
					case SensorType.RotationVector:
						resultList.Add(typeof(OzC_AndroidSensor_RotationVector));
						break;
					case SensorType.RelativeHumidity:
						resultList.Add(typeof(OzC_AndroidSensor_RelativeHumidity));
						break;
					case SensorType.AmbientTemperature:
						resultList.Add(typeof(OzC_AndroidSensor_AmbientTemperature));
						break;
					case SensorType.GameRotationVector:
						resultList.Add(typeof(OzC_AndroidSensor_GameRotationVector));
						break;
					case SensorType.SignificantMotion:
						resultList.Add(typeof(OzC_AndroidSensor_SignificantMotion));
						break;
					case SensorType.StepCounter:
						resultList.Add(typeof(OzC_AndroidSensor_StepCounter));
						break;
					case SensorType.GeomagneticRotationVector:
						resultList.Add(typeof(OzC_AndroidSensor_GeomagneticRotationVector));
						break;
					// These types, and any type not listed in the switch, add nothing, so no
					// connection is created for them.
					case SensorType.MagneticFieldUncalibrated:
						break;
					case SensorType.GyroscopeUncalibrated:
						break;
					case SensorType.StepDetector:
						break;
					case SensorType.DevicePrivateBase:
						break;
				}
			}
			return resultList;
		}

		/// <summary>
		/// Does the genarations of new Android Sensor objects.
		/// </summary>
		protected override void DoStart()
		{
			base.DoStart();
			List<Type> supportedSensors = this.GetSupportedSensors();
			foreach (Type sensorType in supportedSensors)
			{
				// SingleOrDefault throws if the manager already holds more than one connection of
				// this type; a subclass instance does not match because the type comparison is
				// exact.
				OzC searchResult = OzConnectionManager.Instance.Select().Query().SingleOrDefault(x => x.GetType() == sensorType);
				if (searchResult == null)
				{
					// Each listed class needs a public parameterless constructor, or Activator
					// throws.
					var instance = System.Activator.CreateInstance(sensorType);
					OzC_AndroidSensor sensor = instance as OzC_AndroidSensor;
					// The new connection is set not to connect when the program starts.
					sensor.Config.ConnectOnStartup = false;
					OzConnectionManager.Instance.AddProtectedModifiableItem(sensor);
				}
			}
		}
	}
}
