// Stand-in for the Google Play services API: Android.Gms.Common.GoogleApiAvailability.
namespace Android.Gms.Common
{
    public class GoogleApiAvailability : Java.Lang.Object
    {
        /// <summary>
        /// Whether the phone has Play services (it has unless the device says otherwise).
        /// </summary>
        public static bool Present { get; set; } = true;

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context)
        {
            return Present ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
        }
    }
}
