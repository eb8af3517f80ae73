// Stand-in for the Google Play services API: Android.Gms.Location.LocationCallback.
namespace Android.Gms.Location
{
    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result)
        {
        }
    }
}
