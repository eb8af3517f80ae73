// Stand-in for the Android API: Android.Provider.EmailDataKind, the e-mail address types.
namespace Android.Provider
{
    public enum EmailDataKind
    {
        Custom = 0,
        Home = 1,
        Work = 2,
        Other = 3,
        Mobile = 4
    }
}
