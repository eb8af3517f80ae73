// Stand-in for the Android API: Android.Locations.Location, one position fix.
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
    }
}
