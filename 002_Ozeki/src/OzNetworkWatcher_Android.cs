/*
 * Watches Android connectivity broadcasts and turns them into framework events.
 * OzNetworkWatcher_Android holds a single listener and registers it with OzFrameworkAndroid in its
 * static constructor; the Watcher getter retries the registration until it succeeds. Each
 * broadcast first raises the address-changed event. It then reads the active network from
 * ConnectivityManager and raises either the disconnected event or one connected event for a Wi-Fi,
 * Ethernet or mobile type.
 */
using System;
using System.Net.NetworkInformation;

namespace Ozeki
{
    namespace Droid
    {
		public static class OzNetworkWatcher_Android
		{
			private static bool _inited = false;
			private static OzNetworkChangedListener _watcherInstance = new OzNetworkChangedListener();
			public static OzNetworkChangedListener Watcher
			{
				get
				{
					// _inited takes the registration result, so a false return leads to another
					// attempt on the next access.
					if (!_inited)
					{
						var xxx = OzFrameworkAndroid.RegisterNetworkChangedListener(_watcherInstance);
						_inited = xxx;
					}
					return _watcherInstance;

				}
			}

			static OzNetworkWatcher_Android()
			{
				var xxx = OzFrameworkAndroid.RegisterNetworkChangedListener(_watcherInstance);
				_inited = xxx;
			}
		}

		[global::Android.Content.BroadcastReceiver(Enabled = true, Label = "SMS Receiver")]
		public class OzNetworkChangedListener : global::Android.Content.BroadcastReceiver, IOzNetworkWatcher
		{
			static readonly OzLogSource LogSource = OzLogSource.Create("OzNetworkChangedListener");

			public event EventHandler OnWiFiConnected;
			public event EventHandler OnMobileConnected;
			public event EventHandler OnEthernetConnected;
			public event EventHandler OnDisconnected;
			public event EventHandler OnNetworkAvailabilityChanged;
			public event EventHandler OnNetworkAddressChanged;

			public OzNetworkChangedListener()
			{
			}

			public override void OnReceive(global::Android.Content.Context context, global::Android.Content.Intent intent)
			{
				// Raised for every broadcast, before the state check and whether or not that check
				// succeeds.
				CallNetworkAddressChanged();

				try
				{
					var connectivityManager = (Android.Net.ConnectivityManager)OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(global::Android.Content.Context.ConnectivityService);

					// A missing, unavailable or unconnected active network counts as disconnected,
					// and no connected event follows.
					if (connectivityManager.ActiveNetworkInfo is null || !connectivityManager.ActiveNetworkInfo.IsAvailable || !connectivityManager.ActiveNetworkInfo.IsConnected)
					{
						CallOnDisconnected();
						return;
					}


                    // Other connectivity types, such as VPN or MobileMms, raise no connected
                    // event.
                    if (( connectivityManager.ActiveNetworkInfo.IsAvailable && connectivityManager.ActiveNetworkInfo.IsConnected == true))
					{
						if (connectivityManager.ActiveNetworkInfo.Type == Android.Net.ConnectivityType.Wifi)
						{
							CallOnWiFiConnected();
						}
						else if (connectivityManager.ActiveNetworkInfo.Type == Android.Net.ConnectivityType.Ethernet)
						{
							CallOnEthernetConnected();
						}
						else if (connectivityManager.ActiveNetworkInfo.Type == Android.Net.ConnectivityType.Mobile ||
							connectivityManager.ActiveNetworkInfo.Type == Android.Net.ConnectivityType.MobileSupl ||
							connectivityManager.ActiveNetworkInfo.Type == Android.Net.ConnectivityType.MobileHipri ||
							connectivityManager.ActiveNetworkInfo.Type == Android.Net.ConnectivityType.MobileDun)
						{
							CallOnMobileConnected();
                        }
                    }
                    
                }
				catch (Exception e)
				{
					// Errors are shown to the user as a long toast and logged, and are not
					// rethrown to the broadcast system.
					var sss = "Error in network state monitoring. " + e.Message;
					global::Android.Widget.Toast.MakeText(context, sss, global::Android.Widget.ToastLength.Long).Show();
					OzLogger.Log(LogSource, LogLevel.Error, sss);
				}
			}

			/// <summary>
			/// Each Call helper copies the event delegate to a local before the null check, so a
			/// handler removed on another thread between check and call cannot cause a null
			/// invocation.
			/// </summary>
			private void CallNetworkAddressChanged()
			{
				var e = OnNetworkAddressChanged;
				if (e != null)
				{
					e.Invoke(this, EventArgs.Empty);
				}
			}

			private void CallOnWiFiConnected()
			{
				var e = OnWiFiConnected;
				if (e != null)
				{
					e.Invoke(this, EventArgs.Empty);
				}
			}

			private void CallOnMobileConnected()
			{
				var e = OnMobileConnected;
				if (e != null)
				{
					e.Invoke(this, EventArgs.Empty);
				}

			}

			private void CallOnDisconnected()
			{
				var e = OnDisconnected;
				if (e != null)
				{
					e.Invoke(this, EventArgs.Empty);
				}
			}

			private void CallOnEthernetConnected()
			{
				var e = OnEthernetConnected;
				if (e != null)
				{
					e.Invoke(this, EventArgs.Empty);
				}
			}
		}
	}
}
