// Stand-in for the Android API: Android.OS.BatteryManager, the phone's battery (3000 mAh).
using Android.Content;

namespace Android.OS
{
    /// <summary>
    /// The battery is at the level and on the charger the device was last given (Report, which
    /// sends the sticky ACTION_BATTERY_CHANGED broadcast); 80% and unplugged at the start.
    /// </summary>
    public class BatteryManager : Java.Lang.Object
    {
        public const string ExtraHealth = "health";
        public const string ExtraLevel = "level";
        public const string ExtraPlugged = "plugged";
        public const string ExtraPresent = "present";
        public const string ExtraScale = "scale";
        public const string ExtraStatus = "status";
        public const string ExtraTechnology = "technology";
        public const string ExtraTemperature = "temperature";
        public const string ExtraVoltage = "voltage";

        const int CapacityMicroAh = 3000000;

        static int _level = 80;
        static int _plugged;

        /// <summary>
        /// The battery's properties; long.MinValue (unsupported) for the energy counter, as most
        /// phones report.
        /// </summary>
        public int GetIntProperty(int id)
        {
            switch ((BatteryProperty)id)
            {
                case BatteryProperty.ChargeCounter: return CapacityMicroAh / 100 * _level;
                case BatteryProperty.CurrentNow:
                case BatteryProperty.CurrentAverage: return _plugged != 0 ? 1000000 : -300000;
                case BatteryProperty.Capacity: return _level;
                default: return int.MinValue;
            }
        }

        public long GetLongProperty(int id)
        {
            return id == (int)BatteryProperty.EnergyCounter ? long.MinValue : GetIntProperty(id);
        }

        /// <summary>
        /// The battery is at the level (percent) and on the charger (0 none, 1 AC, 2 USB) the device
        /// is given: the sticky ACTION_BATTERY_CHANGED broadcast tells it.
        /// </summary>
        public static void Report(int level, int plugged)
        {
            _level = level;
            _plugged = plugged;
            Android.Runtime.DeviceHost.SendStickyBroadcast(BatteryChangedIntent());
        }

        /// <summary>
        /// The battery state as the ACTION_BATTERY_CHANGED intent carries it: level of scale 100,
        /// plugged 0/1 (AC)/2 (USB), charging (2) or discharging (3), good health, 25.0°C.
        /// </summary>
        internal static Intent BatteryChangedIntent()
        {
            return new Intent(Intent.ActionBatteryChanged)
                .PutExtra(ExtraPresent, true)
                .PutExtra(ExtraTechnology, "Li-ion")
                .PutExtra(ExtraHealth, 2)
                .PutExtra(ExtraPlugged, _plugged)
                .PutExtra(ExtraStatus, _plugged != 0 ? (_level == 100 ? 5 : 2) : 3)
                .PutExtra(ExtraLevel, _level)
                .PutExtra(ExtraScale, 100)
                .PutExtra(ExtraTemperature, 250)
                .PutExtra(ExtraVoltage, 3700 + 5 * _level);
        }
    }
}
