using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Hardware;

namespace Ozeki.Droid
{
	/// <summary>
	/// Listener for sensor value and accuracy changes.
	/// </summary>
	public class OzAndroidSensorValueListener :  Java.Lang.Object, ISensorEventListener
	{
		/// <summary>
		/// Called when accuracy of the measurement changed.
		/// </summary>
		public event EventHandler<OzEventArgs<OzAndroidSensorStatus>> OnAccuracyStatusChanged;

		/// <summary>
		/// Called when the sensor has generated a value.
		/// </summary>
		public event EventHandler<OzEventArgs<SensorEvent>> OnMeasure;

		public void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy)
		{
			// Raise is expected to tolerate having no handlers attached, since the connection
			// removes its handlers when it disconnects.
			OnAccuracyStatusChanged.Raise(this, new OzEventArgs<OzAndroidSensorStatus>((OzAndroidSensorStatus)accuracy));
		}

		public void OnSensorChanged(SensorEvent e)
		{
			OnMeasure.Raise(this, new OzEventArgs<SensorEvent>(e));
		}
	}
}
