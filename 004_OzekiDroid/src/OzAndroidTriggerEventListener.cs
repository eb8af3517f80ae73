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
	/// A listener for observing triggering of trigger sensors.
	/// </summary>
	public class OzAndroidTriggerEventListener :  TriggerEventListener
	{
		/// <summary>
		/// Called when a trigger sensor is triggered.
		/// </summary>
		public event EventHandler<OzEventArgs<TriggerEvent>> OnTriggered;

		/// <summary>
		/// Called when the sensor triggered.
		/// </summary>
		/// <param name="e">The trigger event.</param>
		public override void OnTrigger (TriggerEvent e)
		{
            // Trigger sensors fire once per request, so this event is raised at most once per
            // trigger request.
            OnTriggered.Raise(this, new OzEventArgs<TriggerEvent>(e));
		}
	}
}
