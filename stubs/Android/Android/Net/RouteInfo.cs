// Stand-in for the Android API: Android.Net.RouteInfo; the stand-in knows only default routes
// (one per gateway).
using Java.Net;

namespace Android.Net
{
    public class RouteInfo : Java.Lang.Object
    {
        internal RouteInfo(InetAddress gateway)
        {
            Gateway = gateway;
        }

        public InetAddress Gateway { get; }

        public bool IsDefaultRoute => true;
    }
}
