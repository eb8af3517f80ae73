// Stand-in for the Google Play services API: Android.Gms.Location.LocationResult.
using System.Collections.Generic;

namespace Android.Gms.Location
{
    public class LocationResult : Java.Lang.Object
    {
        internal LocationResult(IList<Android.Locations.Location> locations)
        {
            Locations = locations;
        }

        public IList<Android.Locations.Location> Locations { get; }
    }
}
