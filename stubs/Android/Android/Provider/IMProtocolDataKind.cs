// Stand-in for the Android API: Android.Provider.IMProtocolDataKind, the instant messaging protocols.
namespace Android.Provider
{
    public enum IMProtocolDataKind
    {
        Custom = -1,
        Aim = 0,
        Msn = 1,
        Yahoo = 2,
        Skype = 3,
        Qq = 4,
        GoogleTalk = 5,
        Icq = 6,
        Jabber = 7,
        NetMeeting = 8
    }
}
