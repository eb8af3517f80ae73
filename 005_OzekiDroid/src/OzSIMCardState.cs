namespace Ozeki.Droid
{
    /// <summary>
    /// The state of a SIM card. The values are Android's SimState numbers, since the state is cast
    /// from TelephonyManager.SimState.
    /// </summary>
    public enum OzSIMCardState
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
