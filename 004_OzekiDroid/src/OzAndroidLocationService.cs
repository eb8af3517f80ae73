using Android.Gms.Location;

namespace Ozeki.Droid
{
    /// <summary>
    /// The app's connection to the location service of Google Play services.
    /// </summary>
    public class OzAndroidLocationService
    {
        /// <summary>
        /// The fused location provider; null until connected.
        /// </summary>
        public FusedLocationProviderClient Client { get; private set; }

        public bool IsConnected
        {
            get { return Client != null; }
        }

        public void Connect()
        {
            Client = LocationServices.GetFusedLocationProviderClient(OzFrameworkAndroid.AndroidExecutionContext);
        }
    }
}
