// Stand-in for the Google Play services API: Android.Gms.Location.FusedLocationProviderClient.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Android.Gms.Location
{
    /// <summary>
    /// A position the device is given (Report) reaches every callback with requested updates.
    /// </summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        static readonly object _sync = new object();
        static readonly List<LocationCallback> _callbacks = new List<LocationCallback>();

        internal FusedLocationProviderClient()
        {
        }

        /// <summary>
        /// A callback asked for again replaces its earlier request.
        /// </summary>
        public Task RequestLocationUpdates(LocationRequest request, LocationCallback callback, Android.OS.Looper looper)
        {
            lock (_sync)
            {
                if (!_callbacks.Contains(callback))
                    _callbacks.Add(callback);
            }
            return Task.CompletedTask;
        }

        public Task RemoveLocationUpdates(LocationCallback callback)
        {
            lock (_sync)
                _callbacks.Remove(callback);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A fix of the phone's position, from the fused provider.
        /// </summary>
        public static void Report(double latitude, double longitude)
        {
            var location = new Android.Locations.Location("fused")
            {
                Latitude = latitude,
                Longitude = longitude,
                Time = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            List<LocationCallback> callbacks;
            lock (_sync)
                callbacks = _callbacks.ToList();
            foreach (var callback in callbacks)
                callback.OnLocationResult(new LocationResult(new List<Android.Locations.Location> { location }));
        }
    }
}
