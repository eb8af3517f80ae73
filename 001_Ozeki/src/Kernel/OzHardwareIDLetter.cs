namespace Ozeki
{
    /// <summary>
    /// The letter that marks which hardware a hardware ID comes from.
    /// </summary>
    public enum OzHardwareIDLetter
    {
        CPU,
        HDD,
        MAC,
        IMEI
    }
}
