// Stand-in for the Google Play services API: Android.Gms.Location.LocationRequest (the device
// reports each fix it is given, whatever the request asks).
namespace Android.Gms.Location
{
    public class LocationRequest : Java.Lang.Object
    {
        public static LocationRequest Create()
        {
            return new LocationRequest();
        }

        public LocationRequest SetPriority(int priority)
        {
            return this;
        }

        public LocationRequest SetInterval(long millis)
        {
            return this;
        }

        public LocationRequest SetFastestInterval(long millis)
        {
            return this;
        }

        public LocationRequest SetSmallestDisplacement(float meters)
        {
            return this;
        }
    }
}
