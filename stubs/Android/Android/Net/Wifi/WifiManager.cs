// Stand-in for the Android API: Android.Net.Wifi.WifiManager. Nothing of it is called yet; it is here
// so that the namespace the code imports exists.
namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        WifiManager()
        {
        }
    }
}
