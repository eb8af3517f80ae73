// Stand-in for the Android API: Android.Telephony.SimState (TelephonyManager.SIM_STATE_* values).
namespace Android.Telephony
{
    public enum SimState
    {
        Unknown = 0,
        Absent = 1,
        PinRequired = 2,
        PukRequired = 3,
        NetworkLocked = 4,
        Ready = 5,
        NotReady = 6,
        PermDisabled = 7,
        CardIoError = 8,
        CardRestricted = 9
    }
}
