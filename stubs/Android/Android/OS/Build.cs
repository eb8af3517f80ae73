// Stand-in for the Android API: Android.OS.Build, describing the emulated phone (API level 30).
namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer => "generic";

        public static string Model => "Phone";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)30;

            public static string Release => "11";
        }
    }
}
