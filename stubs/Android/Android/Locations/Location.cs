// Stand-in for the Android API: Android.Locations.Location, one position fix.
using System.Globalization;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Milliseconds since 1970 (UTC).
        /// </summary>
        public long Time { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Location[{0} {1:0.000000},{2:0.000000}]", Provider, Latitude, Longitude);
        }
    }
}
