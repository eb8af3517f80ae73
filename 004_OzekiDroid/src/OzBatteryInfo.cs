/*
 * Holds one snapshot of Android battery readings as plain fields and turns them into display
 * strings. Each Get...Info method formats one field with its unit, and each matching ...Sentence
 * method puts a label in front of it. ToString joins the sentences with CRLF line breaks into a
 * full report. The four counter fields use the minimum value of their type to mark that the device
 * gave no reading, and their formatters then return NotSupported. Health, status and plugged state
 * are shown through OzA_NiceTypeName.Get rather than as raw numbers.
 */
using Ozeki;

namespace Ozeki.Droid
{
    public struct OzBatteryInfo
    {
        /// <summary>
        /// Returned by GetCapacityInfo, GetEnergyInfo, GetCurrentInfo and GetAverageCurrentInfo
        /// when their field holds the no-reading marker.
        /// </summary>
        public const string NotSupported = "Not supported by this device.";
        public string Technology;

        public OzBatteryHealth Health;
        public OzBatteryStatus Status;
        public OzBatteryPlugged Plugged;

        public bool Present;

        /// <summary>
        /// Raw level counted out of Scale, not a percentage; GetLevelInfo converts it.
        /// </summary>
        public int Level;
        public int Scale;
        /// <summary>
        /// Kept in tenths of a degree Celsius, as Android's battery intent reports it;
        /// GetTemperatureInfo divides by 10.
        /// </summary>
        public int Temperature;
        public int Voltage;

        /// <summary>
        /// int.MinValue here, and long.MinValue in EnergyCounter, mean the device gave no value for
        /// that property.
        /// </summary>
        public int ChargeCounter;
        public long EnergyCounter;
        public int CurrentNow;
        public int CurrentAverage;

        public bool IsCharging;

        /// <summary>
        /// Gets level info
        /// </summary>
        /// <returns>Level info [%]</returns>
        public string GetLevelInfo()
        {
            // The ratio is computed in double and the cast truncates it. For example, Level 45 and
            // Scale 50 give 90%, and Level 2 and Scale 3 give 66.66, shown as 66%.
            int levelPercentage = (int)((double)Level / (double)Scale * 100);
            return levelPercentage.ToString() + "%";
        }

        /// <summary>
        /// Gets level info sentence
        /// </summary>
        /// <returns>Level info sentence</returns>
        public string GetLevelInfoSentence()
        {
            string levelInfo = GetLevelInfo();
            return "Current Battery level is " + levelInfo;
        }

        /// <summary>
        /// Gets voltage info
        /// </summary>
        /// <returns>Battery voltage[mV]</returns>
        public string GetVoltageInfo()
        {
            return Voltage.ToString() + "mV";
        }

        /// <summary>
        /// Gets voltage info sentence
        /// </summary>
        /// <returns>Voltage info sentence</returns>
        public string GetVoltageInfoSentence()
        {
            string voltageInfo = GetVoltageInfo();
            return "Current Battery voltage is " + voltageInfo;
        }

        /// <summary>
        /// Gets charging info
        /// </summary>
        /// <returns>Charging info</returns>
        public string GetChargingInfo()
        {
            return OzA_NiceTypeName.Get(Status);
        }

        public string GetPluggedInfo()
        {
            return OzA_NiceTypeName.Get(Plugged);
        }

        /// <summary>
        /// Gets charging info sentence.
        /// </summary>
        /// <returns>Charging info sentence.</returns>
        public string GetChargingInfoSentence()
        {
            // Puts the charging status and the plugged source on two lines of one reply.
            return "Chargin status: " + GetChargingInfo() + "\r\n" + GetPluggedInfo();
        }

        /// <summary>
        /// Gets temperature info
        /// </summary>
        /// <returns>Battery temperature in Celsius</returns>
        public string GetTemperatureInfo()
        {
            // Integer division drops the fraction, so a reading of 257 shows as "25°C" and -5
            // shows as "0°C".
            return (Temperature/10) + "°C";
        }

        /// <summary>
        /// Gets temperature info sentence
        /// </summary>
        /// <returns>Temperature info sentence</returns>
        public string GettemperatureInfoSentence()
        {
            return "Current Battery temperature is " + GetTemperatureInfo();
        }

        public string GetExtraInfoSentence()
        {
            // Lists only the four counter readings, so each of its lines may end in the
            // NotSupported text on devices that lack them.
            return GetCapacityInfoSentence() + "\r\n"
                + GetEnergyInfoSentence() + "\r\n" + GetCurrentInfoSentence() + "\r\n" + GetAverageCurrentInfoSentence();
        }

        /// <summary>
        /// Gets battery heaalth info
        /// </summary>
        /// <returns>Battery heaalth</returns>
        public string GetHealthInfo()
        {
            return OzA_NiceTypeName.Get(Health);
        }

        public string GetHealthInfoSentence()
        {
            return "Battery health: " + GetHealthInfo();
        }

        public string GetCapacityInfo()
        {
            // For example, 3000000 gives "3000000µAh", while int.MinValue falls through to
            // NotSupported.
            if (this.ChargeCounter != int.MinValue)
                return this.ChargeCounter + "µAh";

            return NotSupported;
        }

        public string GetCapacityInfoSentence()
        {
            return "Battery capacity: " + GetCapacityInfo();
        }

        public string GetEnergyInfo()
        {
            if (this.EnergyCounter != long.MinValue)
                return this.EnergyCounter + "nWh";

            return NotSupported;
        }

        public string GetEnergyInfoSentence()
        {
            return "Remaining energy: " + GetEnergyInfo();
        }

        public string GetCurrentInfo()
        {
            if (this.CurrentNow != int.MinValue)
                return this.CurrentNow + "µA";

            return NotSupported;
        }

        public string GetCurrentInfoSentence()
        {
            return "Current: " + GetCurrentInfo();
        }

        public string GetAverageCurrentInfo()
        {
            if (this.CurrentAverage != int.MinValue)
                return this.CurrentAverage + "µA";

            return NotSupported;
        }

        public string GetAverageCurrentInfoSentence()
        {
            return "Average current: " + GetAverageCurrentInfo();
        }

        public string IsBatteryPresent()
        {
            if (!Present)
                return "Battery is Absent";
            else
                return "Battery is present.";
        }

        public override string ToString()
        {
            // Full report in a fixed order: presence, health, level, voltage, charging,
            // temperature, then the extra counters. OzCCharger sends it for the "detail" command.
            return IsBatteryPresent() + "\r\n"
                + GetHealthInfoSentence() + "\r\n"
                + GetLevelInfoSentence() + "\r\n"
                + GetVoltageInfoSentence() + "\r\n"
                + GetChargingInfoSentence() + "\r\n"
                + GettemperatureInfoSentence() + "\r\n"
                + GetExtraInfoSentence();
        }
    }
}
