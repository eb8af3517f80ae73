// Stand-in for the Google Play services API: Android.Gms.Common.ConnectionResult codes.
namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }
}
