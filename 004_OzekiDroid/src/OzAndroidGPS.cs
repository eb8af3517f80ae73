using System;
using Android.Gms.Common;
using Android.Gms.Location;

namespace Ozeki.Droid
{
    /// <summary>
    /// The phone's position from Google Play services' fused location provider. Start connects to
    /// the location service (OnServiceConnected) and asks for updates as LocationRequest says; each
    /// fix is raised as OnGPSDataReceived. Stop ends the updates.
    /// </summary>
    public class OzAndroidGPS : LocationCallback
    {
        private static OzAndroidGPS _instance;
        private static readonly object _sync = new object();

        public static OzAndroidGPS Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                lock (_sync)
                {
                    if (_instance == null)
                        _instance = new OzAndroidGPS();
                    return _instance;
                }
            }
        }

        public static bool IsPlayServicesAvailable()
        {
            return GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(OzFrameworkAndroid.AndroidExecutionContext) == ConnectionResult.Success;
        }

        public LocationRequest LocationRequest { get; private set; }

        public OzAndroidLocationService LocationService { get; private set; }

        public event EventHandler OnServiceConnected;

        public event EventHandler<OzGPSDataArgs> OnGPSDataReceived;

        private OzAndroidGPS()
        {
            LocationRequest = LocationRequest.Create();
            LocationService = new OzAndroidLocationService();
        }

        /// <summary>
        /// Asks for updates with the current request; asking again replaces the earlier request.
        /// </summary>
        public void Start()
        {
            if (!LocationService.IsConnected)
            {
                LocationService.Connect();
                OnServiceConnected?.Invoke(this, EventArgs.Empty);
            }
            LocationService.Client.RequestLocationUpdates(LocationRequest, this, null);
        }

        public void Stop()
        {
            if (LocationService.IsConnected)
                LocationService.Client.RemoveLocationUpdates(this);
        }

        public override void OnLocationResult(LocationResult result)
        {
            foreach (var location in result.Locations)
            {
                var time = DateTimeOffset.FromUnixTimeMilliseconds(location.Time).LocalDateTime;
                OnGPSDataReceived.Raise(this, new OzGPSDataArgs(new OzGPSData(location.Latitude, location.Longitude, time)));
            }
        }
    }
}
