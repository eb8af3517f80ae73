// Stand-in for the Android API: Android.Net.ConnectivityType.
namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        MobileMms = 2,
        MobileSupl = 3,
        MobileDun = 4,
        MobileHipri = 5,
        Ethernet = 9,
        Vpn = 17,
    }
}
