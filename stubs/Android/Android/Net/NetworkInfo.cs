// Stand-in for the Android API: Android.Net.NetworkInfo; a network the device reports is connected.
namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type)
        {
            Type = type;
        }

        public ConnectivityType Type { get; }

        public bool IsAvailable => true;

        public bool IsConnected => true;

        public bool IsConnectedOrConnecting => true;
    }
}
