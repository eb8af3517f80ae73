// Stand-in for the Android API: Android.Provider.PhoneDataKind, the phone number types.
namespace Android.Provider
{
    public enum PhoneDataKind
    {
        Custom = 0,
        Home = 1,
        Mobile = 2,
        Work = 3,
        FaxWork = 4,
        FaxHome = 5,
        Pager = 6,
        Other = 7
    }
}
