/*
 * Holds one process-wide Android feature object. It relays browser notifications and activity
 * state changes as events. It also dispatches incoming messages to callbacks registered under
 * integer keys, and ProcessMessage runs the matching callback on its own thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.OS;

namespace Ozeki.Droid
{
	/// <summary>
	/// Activity lifecycle stage reported through OnActivityStateModified.
	/// </summary>
	public enum OzActivityState
	{
		Resumed = 0,
		Paused = 1,
		Destroyed = 2,
	}

	public class OzFeatureAndroid : OzFeature
	{
		#region Singleton

		static readonly object _sync = new object();
		static OzFeatureAndroid _instance;
		public static OzFeatureAndroid Instance
		{
			get
			{
				if (_instance != null)
					return _instance;

				// The double check is to ensure thread safety
				lock (_sync)
				{
					// Second check inside the lock: another thread may have created the instance
					// while this one waited.
					if (_instance != null)
						return _instance;

					_instance = new OzFeatureAndroid();
				}

				return _instance;
			}
		}

		OzFeatureAndroid() { }

		#endregion

		Dictionary<int, Action<Bundle>> _callbacksByWhat = new Dictionary<int, Action<Bundle>>();

		public event EventHandler<string> OnBrowserNotification;
		internal void CallOnBrowserNotification(string encodedMessage)
		{
			OnBrowserNotification?.Invoke(this, encodedMessage);
		}

		public event EventHandler<OzActivityState> OnActivityStateModified;
		internal void CallOnActivityStateModified(OzActivityState activityState)
		{
			OnActivityStateModified?.Invoke(this, activityState);
		}

		public void RegisterCallback(int what, Action<Bundle> callback)
		{
			// A key can hold only one callback; a duplicate registration is logged and the
			// existing callback is kept.
			if (_callbacksByWhat.ContainsKey(what))
			{
				OzLog.Error(OzFrameworkAndroid.LogCatTag, "Failed to register callback with what " + what.ToString());
				return;
			}

			_callbacksByWhat.Add(what, callback);
		}

		public void UnregisterCallback(int what)
		{
			if (!_callbacksByWhat.ContainsKey(what))
			{
				OzLog.Error(OzFrameworkAndroid.LogCatTag, "Failed to unregister callback with what " + what.ToString());
				return;
			}

			_callbacksByWhat.Remove(what);
		}

		internal void ProcessMessage(int what, Bundle bundle)
		{
			if (!_callbacksByWhat.ContainsKey(what))
			{
				OzLog.Error(OzFrameworkAndroid.LogCatTag, "Cannot process data with what " + what.ToString() + ". No callback registered for it.");
				return;
			}

			// The callback is fetched before the thread starts, so unregistering it afterwards
			// does not stop this run.
			var callback = _callbacksByWhat[what];
			new Thread(() => { callback(bundle); }).Start();
		}
	}
}
