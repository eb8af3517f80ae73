using System;
using System.Globalization;

namespace Ozeki
{
    /// <summary>
    /// A position fix: latitude and longitude in degrees, and when it was taken.
    /// </summary>
    public class OzGPSData
    {
        public double Latitude { get; }
        public double Longitude { get; }
        public DateTime Time { get; }

        public OzGPSData(double latitude, double longitude, DateTime time)
        {
            Latitude = latitude;
            Longitude = longitude;
            Time = time;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Latitude: {0:0.000000}, Longitude: {1:0.000000}, Time: {2:yyyy-MM-dd HH:mm:ss}", Latitude, Longitude, Time);
        }
    }
}
