using System;

namespace Ozeki
{
    /// <summary>
    /// Tells whether a charger powers the device, and the battery level.
    /// </summary>
    public class OzPowerChangeArgs : EventArgs
    {
        public bool Charging { get; }
        public string BatteryLevel { get; }

        public OzPowerChangeArgs(bool charging, string batteryLevel)
        {
            Charging = charging;
            BatteryLevel = batteryLevel;
        }
    }
}
