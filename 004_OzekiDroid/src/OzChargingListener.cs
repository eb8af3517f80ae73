/*
 * Reads Android battery state and republishes it as OzBatteryInfo values. One shared listener
 * instance is registered for the battery-changed broadcast by Start and removed by Stop. Each
 * broadcast it receives is converted by GetBatteryInfoFromIntent and raised through
 * OnCharginStateChanged. GetCurrentBatteryInfo gives an on-demand reading, without waiting for a
 * broadcast, by fetching the sticky battery intent. Intent extras supply the basic readings, and
 * BatteryManager properties supply the current and counter values.
 */
using System;
using Android.OS;
using Android.Content;

namespace Ozeki.Droid
{
    [BroadcastReceiver(Enabled = true, Label = "Charging state receiver")]
    public class OzChargingListener : BroadcastReceiver
    {

        /// <summary>
        /// Event on battery state changed
        /// </summary>
        public event EventHandler<OzEventArgs<OzBatteryInfo>> OnCharginStateChanged;

        static object _sync = new object();
        static OzChargingListener _instance;
        /// <summary>
        /// Lazily created under _sync, with a second null check inside the lock so concurrent first
        /// calls share one listener.
        /// </summary>
        public static OzChargingListener Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzChargingListener();

                    return _instance;
                }
            }
        }

        void CallOnChargingStateChanged(OzBatteryInfo state)
        {
            OnCharginStateChanged.Raise(this, new OzEventArgs<OzBatteryInfo>(state));
        }

        public override void OnReceive(Context context, Intent intent)
        {
            OzLoggerAdvanced.LogDebug("Battery intent: " + intent.ToString());
            OzBatteryInfo batteryInfo = GetBatteryInfoFromIntent(intent);

            // Handlers run on whatever thread delivers the broadcast, after the whole intent has
            // been converted.
            CallOnChargingStateChanged(batteryInfo);
        }

        public void Start()
        {
            IntentFilter filter = new IntentFilter();
            filter.AddAction(Intent.ActionBatteryChanged);
            // Registers the shared Instance rather than this object, so Start and Stop always act
            // on the receiver whose event OzCCharger subscribes to.
            OzFrameworkAndroid.RegisterBroadcastReceiver(Instance, filter);
        }

        public void Stop()
        {
            OzFrameworkAndroid.UnregisterBroadcastReceiver(Instance);
        }

        public OzBatteryInfo GetCurrentBatteryInfo()
        {
            IntentFilter intileFilter = new IntentFilter(Intent.ActionBatteryChanged);
            // Passing a null receiver registers nothing; Android returns the last sticky
            // battery-changed intent, which serves as a one-off current reading.
            Intent batteryStatus = OzFrameworkAndroid.AndroidExecutionContext.RegisterReceiver(null, intileFilter);

            return GetBatteryInfoFromIntent(batteryStatus);
        }

        public OzBatteryInfo GetBatteryInfoFromIntent(Intent batteryStatus)
        {
            BatteryManager batteryManager = (BatteryManager)OzFrameworkAndroid.AndroidExecutionContext.GetSystemService(Context.BatteryService);

            OzBatteryInfo ret = new OzBatteryInfo();


            ret.Technology = batteryStatus.GetStringExtra(global::Android.OS.BatteryManager.ExtraTechnology);
            // Health and status fall back to 1, plugged falls back to 0 and scale to 100 when the
            // intent lacks those extras.
            ret.Health = (OzBatteryHealth)batteryStatus.GetIntExtra(BatteryManager.ExtraHealth, 1);

            int intPlugged = batteryStatus.GetIntExtra(BatteryManager.ExtraPlugged, 0);
            ret.Plugged = (OzBatteryPlugged)intPlugged;

            ret.Status = (OzBatteryStatus)batteryStatus.GetIntExtra(BatteryManager.ExtraStatus, 1);
            ret.Level = batteryStatus.GetIntExtra(BatteryManager.ExtraLevel, 0);
            ret.Scale = batteryStatus.GetIntExtra(BatteryManager.ExtraScale, 100);

            // Temperature and voltage are read as generic extras and parsed from their text. A
            // missing extra comes back null, and calling ToString on it throws.
            var temperature = batteryStatus.Extras.Get(BatteryManager.ExtraTemperature);
            ret.Temperature = int.Parse(temperature.ToString());

            var voltage = batteryStatus.Extras.Get(BatteryManager.ExtraVoltage);
            ret.Voltage = int.Parse(voltage.ToString());

            ret.Present = batteryStatus.GetBooleanExtra(global::Android.OS.BatteryManager.ExtraPresent, true);


            // These come from BatteryManager rather than the intent; OzBatteryInfo treats
            // int.MinValue or long.MinValue from them as "not supported".
            ret.ChargeCounter = batteryManager.GetIntProperty((int)BatteryProperty.ChargeCounter);
            ret.CurrentAverage = batteryManager.GetIntProperty((int)BatteryProperty.CurrentAverage);
            ret.CurrentNow = batteryManager.GetIntProperty((int)BatteryProperty.CurrentNow);
            ret.EnergyCounter = batteryManager.GetLongProperty((int)BatteryProperty.EnergyCounter);

            return ret;
        }
    }
}
