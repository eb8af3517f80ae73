// Stand-in for the Android API: Android.Provider.IMTypeDataKind, the instant messaging address types.
namespace Android.Provider
{
    public enum IMTypeDataKind
    {
        Custom = 0,
        Home = 1,
        Work = 2,
        Other = 3
    }
}
