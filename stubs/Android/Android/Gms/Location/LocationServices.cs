// Stand-in for the Google Play services API: Android.Gms.Location.LocationServices.
namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Android.Content.Context context)
        {
            return new FusedLocationProviderClient();
        }
    }
}
